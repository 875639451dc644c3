/*
 * Spawns a message popup. Each ShowMessage call finds the scene object named Canvas, instantiates
 * the Obj prefab under it, and hands the type, the text and ShowDuration to its MessagePanel.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationHelper : Singleton<NotificationHelper>
{
    public GameObject Obj;
    
    public Color SuccessColor;
    public Color ErrorColor;
    public Color InfoColor;
    
    public float ShowDuration = 3f;

    Canvas _canvas;
    public void ShowMessage(MessageType type, string message)
    {
        // Looked up on every call, so an active object named Canvas must exist whenever a message
        // is shown.
        _canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        var msgObj = Instantiate(Obj, _canvas.transform);
        var msgPanel = msgObj.GetComponent<MessagePanel>();
        
        msgPanel.ShowMessage(type, message, ShowDuration);
    }
}
