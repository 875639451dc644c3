/*
 * Fills one player card with a team background, icon, nickname, victory count, two rune sprites
 * and an optional frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerToLoad : MonoBehaviour
{
    [SerializeField]
    private Image _teamBg, _playerIcon, _frame, _rune1, _rune2;
    [SerializeField]
    private TextMeshProUGUI _playerNickname, _victoryCount;
   
    public void Init(Sprite teamBg, Sprite playerIcon, Sprite frame, string nickName, string victoryCount, Sprite rune1, Sprite rune2)
    {
        _teamBg.sprite = teamBg;
        _playerIcon.sprite = playerIcon;
        _playerNickname.text = nickName;
        _victoryCount.text = victoryCount;
        _rune1.sprite = rune1;
        _rune2.sprite = rune2;
        HandleFrame(frame);
    }

    void HandleFrame(Sprite frame)
    {
        Color frameColor = _frame.color;

        // A null frame hides the frame image by zeroing its alpha, and any sprite makes it fully
        // opaque; either way the image keeps its existing tint.
        if (frame == null)
        {
            frameColor.a = 0;
        }
        else
        {
            frameColor.a = 1;
        }

        _frame.color = frameColor;
        _frame.sprite = frame;
    }
}
