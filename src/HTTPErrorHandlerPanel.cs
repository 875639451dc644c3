/*
 * Appends red rich-text entries (title, content, then a dashed separator) to one input field.
 * Clear empties it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HTTPErrorHandlerPanel : MonoBehaviour
{
  public TMP_InputField Text;

  public void AddLog(string title, string content)
  {
    Text.text += "<color=red>" + title + "</color>" + System.Environment.NewLine;
    Text.text += "<color=red>" + content + "</color>" + System.Environment.NewLine;
    Text.text += "-----------------------" + System.Environment.NewLine;
  }

  public void Clear()
  {
    Text.text = "";
  }

}
