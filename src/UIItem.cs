using TMPro;
using UnityEngine;

/// <summary>
/// One entry of a UI list, filled from a data row: a control binding (name and key) or a shop
/// product (title and price).
/// </summary>
public class UIItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _nameText;
    [SerializeField] private TextMeshProUGUI _valueText;

    public virtual void SetItem(GameProduct data, string currency)
    {
        SetTexts(data.TITLE, System.Convert.ToInt32(data.PRICE) + " " + currency);
    }

    public void SetItem(JSONData data)
    {
        SetTexts(data.Name, data.Key);
    }

    private void SetTexts(string name, string value)
    {
        if (_nameText != null)
        {
            _nameText.text = name;
        }

        if (_valueText != null)
        {
            _valueText.text = value;
        }
    }
}
