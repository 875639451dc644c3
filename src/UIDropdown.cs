using TMPro;

/// <summary>
/// Navigation node on a dropdown, so the pad can tell whether its list is open and close it.
/// </summary>
public class UIDropdown : UISelectable
{
    private TMP_Dropdown _dropdown;

    public bool IsExpanded()
    {
        return Dropdown != null && Dropdown.IsExpanded;
    }

    public void Hide()
    {
        if (Dropdown != null)
        {
            Dropdown.Hide();
        }
    }

    private TMP_Dropdown Dropdown
    {
        get
        {
            if (_dropdown == null)
            {
                _dropdown = GetComponent<TMP_Dropdown>();
            }

            return _dropdown;
        }
    }
}
