using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Lists the members of the player's party (after lobbies merge), one line per member with
/// name and role.
/// </summary>
public class PartyPanel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _membersText;

    private readonly List<CustomLobbyPlayer> _members = new List<CustomLobbyPlayer>();

    public void AddOrUpdate(CustomLobbyPlayer player)
    {
        var index = _members.FindIndex(x => x.PlayerId == player.PlayerId);
        if (index >= 0)
        {
            _members[index] = player;
        }
        else
        {
            _members.Add(player);
        }

        Refresh();
    }

    public void Remove(CustomLobbyPlayer player)
    {
        _members.RemoveAll(x => x.PlayerId == player.PlayerId);
        Refresh();
    }

    private void Refresh()
    {
        if (_membersText != null)
        {
            _membersText.text = string.Join("\n", _members.Select(x => x.PlayerName + " (" + x.PlayerType + ")"));
        }
    }
}
