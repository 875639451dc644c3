using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pad and keyboard navigation node on a UI control. Select, Press and Deselect tint the button
/// (highlighted, pressed, back to its own colour); GetBackup finds the nearest usable neighbour
/// when the normal navigation has nowhere to go.
/// </summary>
public class UISelectable : MonoBehaviour
{
    public Button Button;
    public UIWindow Window;
    public UISelectable ButtonToRedirect;
    public bool IsOccluded;

    /// <summary>
    /// The button's own colour, kept while it is tinted by Select or Press.
    /// </summary>
    private Color? _ownColor;

    public virtual void Start()
    {
        if (Button == null)
        {
            Button = GetComponent<Button>();
        }

        if (Window == null)
        {
            Window = GetComponentInParent<UIWindow>();
        }
    }

    public void Select()
    {
        if (Button != null)
        {
            Tint(Button.colors.highlightedColor);
        }
    }

    /// <summary>
    /// Shows the button as held down, without clicking it.
    /// </summary>
    public void Press()
    {
        if (Button != null)
        {
            Tint(Button.colors.pressedColor);
        }
    }

    public void Deselect()
    {
        if (_ownColor.HasValue && Button != null && Button.image != null)
        {
            Button.image.color = _ownColor.Value;
        }

        _ownColor = null;
    }

    /// <summary>
    /// A control is unusable when it is switched off, hidden, behind the current window, or not
    /// interactable.
    /// </summary>
    public bool IsDisabled()
    {
        if (!enabled || !gameObject.activeInHierarchy || IsOccluded)
        {
            return true;
        }

        var selectable = Button != null ? Button : GetComponent<Selectable>();
        return selectable != null && !selectable.interactable;
    }

    /// <summary>
    /// The nearest usable control in the given direction (any direction when none is given). If
    /// nothing lies that way, the nearest usable one anywhere; failing that, the default button
    /// of this control's window.
    /// </summary>
    public UISelectable GetBackup(Vector2 direction = default)
    {
        var candidates = FindObjectsOfType<UISelectable>().Where(x => x != this && !x.IsDisabled()).ToList();
        Vector2 from = transform.position;

        UISelectable best = null;
        float bestDistance = float.MaxValue;

        foreach (var candidate in candidates)
        {
            Vector2 offset = (Vector2)candidate.transform.position - from;

            if (direction != Vector2.zero && offset.x * direction.x + offset.y * direction.y <= 0f)
            {
                continue;
            }

            if (offset.sqrMagnitude < bestDistance)
            {
                bestDistance = offset.sqrMagnitude;
                best = candidate;
            }
        }

        if (best == null && direction != Vector2.zero)
        {
            return GetBackup();
        }

        if (best == null && Window != null && Window.DefaultButton != this)
        {
            return Window.DefaultButton;
        }

        return best;
    }

    private void Tint(Color color)
    {
        if (Button.image == null)
        {
            return;
        }

        if (!_ownColor.HasValue)
        {
            _ownColor = Button.image.color;
        }

        Button.image.color = color;
    }
}
