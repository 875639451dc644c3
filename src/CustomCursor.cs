using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The software mouse cursor of the menus. Its image is hidden while a gamepad is connected; a
/// mouse click raises OnClicked, so the gamepad's UI selection is cleared.
/// </summary>
public class CustomCursor : MonoBehaviour
{
    public static event Action OnClicked;

    public void Init(bool gamepadConnected)
    {
        var image = GetComponent<Image>();
        if (image != null)
        {
            image.enabled = !gamepadConnected;
        }
    }

    void Update()
    {
        // Fire1 is the left mouse button.
        if (Input.GetButtonDown("Fire1"))
        {
            OnClicked?.Invoke();
        }
    }
}
