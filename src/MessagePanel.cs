/*
 * Colours come from the NotificationHelper singleton each time a message is shown; either
 * serialized reference may be left empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A toast notification: shows one message in the colour of its type, then removes itself.
/// </summary>
public class MessagePanel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _messageText;
    [SerializeField] private Image _background;

    public void ShowMessage(MessageType type, string message, float duration)
    {
        if (_messageText != null)
        {
            _messageText.text = message;
        }

        var notifications = Singleton<NotificationHelper>.Instance;
        // Without the helper, the background keeps its prefab colour.
        if (_background != null && notifications != null)
        {
            switch (type)
            {
                case MessageType.Success:
                    _background.color = notifications.SuccessColor;
                    break;
                case MessageType.Error:
                    _background.color = notifications.ErrorColor;
                    break;
                // Any other message type gets the info colour.
                default:
                    _background.color = notifications.InfoColor;
                    break;
            }
        }

        // The whole toast is destroyed after duration seconds.
        Destroy(gameObject, duration);
    }
}
