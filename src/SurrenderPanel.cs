/*
 * Shows a surrender vote for one team: a row for each team member, a countdown fill and the yes/no
 * key images. Init builds or resets the rows, then applies the vote data. UpdateData copies each
 * vote's choice onto the row at the same index, so the rows and the data must share order and
 * count. While the UI manager reports an active vote, Update sends 1 for the FirstChoice button
 * and 0 for SecondChoice.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SurrenderPanel : UIWindow
{
    [SerializeField]
    private GameObject _container;
    private GameObject _votePrefab;
    private List<SurrenderVote> Votes = new List<SurrenderVote>();
    [SerializeField]
    private Image _timer, _keyNo, _keyYes;
    private bool _isInit = false;

    public void Init(SurrenderData data)
    {
        // A team that has shrunk keeps its extra rows.
        if (!_isInit || Votes.Count < CTeamHelper.GetPlayers().Count(x => x.Team == data.Team))
        {
            // One row is created per player on the voting team: all on the first Init, then one for
            // each player who joined since. Later calls just reset the existing rows.
            var team = CTeamHelper.GetPlayers().Where(x => x.Team == data.Team).ToList();

            _votePrefab = Resources.Load<GameObject>("Shared/Ui/SurrenderVote");

            SetKeys();

            Votes.ForEach(x => x.SetDefault());
            foreach (var player in team.Skip(Votes.Count))
            {
                SurrenderVote vote = Instantiate(_votePrefab, _container.transform).GetComponent<SurrenderVote>();

                // A prefab without a SurrenderVote component adds no row.
                if (vote != null)
                {
                    vote.SetDefault();
                    Votes.Add(vote);
                }
            }

            _isInit = true;
        }
        else 
        {
            if (Votes.Count != 0)
            {
                foreach (var vote in Votes)
                {
                    vote.SetDefault();
                }
            }
        }
        

        UpdateData(data);
    }

    public void SetTimer(float timeLeft, float fullDuration)
    {
        // The fill is the fraction of time left; for example, 6 of 30 seconds gives 0.2. A zero
        // duration, a NaN or a negative fraction leaves the fill unchanged.
        float len = timeLeft / fullDuration;
        
        if (fullDuration == 0 || float.IsNaN(len) || len < 0)
            return;

        _timer.fillAmount = len;
    }

    void Update()
    {
        if (!UIManager.Instance.VoteIsActive)
        {
            return;
        }

        if (Input.GetButtonUp("FirstChoice"))
        {
            CPlayerHelper.Instance.Player.PlayerServerObject.SendVote(1);
        }

        if (Input.GetButtonUp("SecondChoice"))
        {
            CPlayerHelper.Instance.Player.PlayerServerObject.SendVote(0);
        }
    }

    public void UpdateData(SurrenderData data)
    {
        if (data != null)
        {
            var mergedList = data.Votes;

            for (int i = 0; i < mergedList.Count; i++)
            {
                // Votes are paired with rows by index, so a vote list longer than the rows throws.
                SurrenderVote uiObject = Votes[i];
                PlayerVote dataObject = mergedList[i];

                uiObject.SetVote(dataObject.Choice);
            }
        }
    }

    void SetKeys()
    {
        string yesKey, noKey;

        // A gamepad gets the L1/R1 key images; otherwise the F1/F2 images are used.
        if (InputDeviceManager.Instance != null && InputDeviceManager.Instance._isGamepadConnected)
        {
            yesKey = "L1";
            noKey = "R1";
        }
        else
        {
            yesKey = "F1";
            noKey = "F2";
        }

        if (_keyYes != null && _keyNo != null)
        {
            _keyYes.sprite = Resources.Load<Sprite>("2D/Surrender/Keys/" + yesKey);
            _keyNo.sprite = Resources.Load<Sprite>("2D/Surrender/Keys/" + noKey);
        }

    }
}
