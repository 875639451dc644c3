/*
 * Shows debug status in five text fields. Each setter writes its text, then colours it by
 * DebugColors: green for success, yellow for warning, red for error and white for info.
 * SetDescription always uses the info colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameSceneDebugPanel : MonoBehaviour
{
  public TextMeshProUGUI CastleText;
  public TextMeshProUGUI ObjectText;
  public TextMeshProUGUI PlayerText;
  public TextMeshProUGUI MinionText;
  public TextMeshProUGUI DescriptionText;

    public void SetCastle(string value,DebugColors type)
    {
        CastleText.text = value;
        SetColor(CastleText, type);
    }

    public void SetObject(string value, DebugColors type)
    {
        ObjectText.text = value;
        SetColor(ObjectText, type);
    }

    public void SetPlayer(string value, DebugColors type)
    {
        PlayerText.text = value;
        SetColor(PlayerText, type);
    }

    public void SetMinion(string value, DebugColors type)
    {
        MinionText.text = value;
        SetColor(MinionText, type);
    }

    public void SetDescription(string text)
    {
        DescriptionText.text = text;
        SetColor(DescriptionText, DebugColors.Info);
    }


    /// <summary>
    /// A DebugColors value outside these four leaves the text's current colour unchanged.
    /// </summary>
    void SetColor(TextMeshProUGUI text, DebugColors type)
    {
        if (type == DebugColors.Success)
        {
            text.color = Color.green;
        }
        else if (type == DebugColors.Warning)
        {
            text.color = Color.yellow;
        }
        else if (type == DebugColors.Error)
        {
            text.color = Color.red;
        }
        else if (type == DebugColors.Info)
        {
            text.color = Color.white;

        }
    }
}
