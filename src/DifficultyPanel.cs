/*
 * Routes the passed difficulty button to the matching LobbyScene selection after the window click.
 * Any other button is ignored.
 */
using JallaRia;
using UnityEngine;
using UnityEngine.UI;

public class DifficultyPanel : UIWindow
{
    [SerializeField] private Button _easyButton;
    [SerializeField] private Button _regularButton;
    [SerializeField] private Button _hardButton;

    public void OnSelectDifficulty(Button button)
    {
        
        if (button == _easyButton)
        {
            OnClick();
            Singleton<LobbyScene>.Instance.SelectEasy();
        }

        if (button == _regularButton)
        {
            OnClick();
            Singleton<LobbyScene>.Instance.SelectRegular();
        }

        if (button == _hardButton)
        {
            OnClick();
            Singleton<LobbyScene>.Instance.SelectHard();
        }
    }
}
