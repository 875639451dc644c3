using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One player's cell in the surrender vote: blank until the player votes, then the colour of the
/// choice (1 surrender, 0 defend).
/// </summary>
public class SurrenderVote : MonoBehaviour
{
    [SerializeField] private Image _image;
    [SerializeField] private Color _defaultColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    [SerializeField] private Color _surrenderColor = Color.green;
    [SerializeField] private Color _defendColor = Color.red;

    public void SetDefault()
    {
        SetColor(_defaultColor);
    }

    public void SetVote(int choice)
    {
        SetColor(choice == 1 ? _surrenderColor : _defendColor);
    }

    private void SetColor(Color color)
    {
        if (_image == null)
        {
            _image = GetComponent<Image>();
        }

        if (_image != null)
        {
            _image.color = color;
        }
    }
}
