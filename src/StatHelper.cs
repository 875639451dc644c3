/*
 * Holds inspector references for a stats overlay and ping display. Update currently does nothing.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StatHelper : MonoBehaviour
{
    public GameObject Graphy;
    public NetworkPingDisplay Ping;
    private GameObject _graphy;
    public bool GraphyShowing;
    void Update()
    {
    }
}
