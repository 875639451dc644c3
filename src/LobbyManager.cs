/*
 * Listens for lobby client connections with an empty handler; `SpawnPositions` is set in the
 * inspector.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class LobbyManager : MonoBehaviour
{
    public List<Transform> SpawnPositions;

    void Start()
    {
        EventManager.SubscribeLocal<LobbyPlayer>(LocalActionTypes.LobbyClientConnected, OnClientConnected);
    }


    private void OnClientConnected(LobbyPlayer player)
    {
    }
}
