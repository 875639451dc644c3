/*
 * One lobby row with a nickname, a leader badge and a kick button. Show and Hide switch the row's
 * background image and text and track IsShowing, and Hide also hides the kick button. A kick click
 * finds the local LobbyPlayer and the LobbyPlayer whose Index equals this row's, and asks the
 * local one to kick the target's PlayerId.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerNickNamePanel : MonoBehaviour
{
    public int Index;
    public TextMeshProUGUI NickNameText;
    public Image LeaderImage;
    public GameObject KickButton;
    public bool IsShowing = false;

    void Start()
    {
        KickButton.SetActive(false);
    }
    public void SetData(string nickName)
    {
        NickNameText.text = nickName;
    }

    public void SetLeader(bool isLeader)
    {
        LeaderImage.enabled = isLeader;
    }

    public void Show()
    {
        GetComponent<Image>().enabled = true;
        NickNameText.enabled = true;
        IsShowing = true;
    }

    public void Hide()
    {
        GetComponent<Image>().enabled = false;
        NickNameText.enabled = false;
        KickButton.SetActive(false);
        IsShowing = false;
    }

    public void OnKickClick()
    {
        LobbyPlayer localPlayer = FindObjectsOfType<LobbyPlayer>().FirstOrDefault(x => x.isLocalPlayer);
        LobbyPlayer targetPlayer = FindObjectsOfType<LobbyPlayer>().FirstOrDefault(x => x.Index == this.Index);
        localPlayer.RequestKick(targetPlayer.PlayerId);
    }

    public void ActivateKick()
    {
        // Keeps a hidden row from ever showing a kick button.
        if (!IsShowing)
        {
            return;
        }

        KickButton.SetActive(true);
    }

    public void DeactivateKick()
    {
        KickButton.SetActive(false);
    }
}
