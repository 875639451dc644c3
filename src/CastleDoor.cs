using UnityEngine;

/// <summary>
/// A castle door (tagged "Door"). It opens while a carrier of its own team is near and closes once
/// they have left; each change runs the door animation and plays its sound.
/// </summary>
public class CastleDoor : MonoBehaviour
{
    public int Team;

    private bool _isOpen;

    public void Open()
    {
        SetOpen(true, AudioKey.CastleDoorOpen);
    }

    public void Close()
    {
        SetOpen(false, AudioKey.CastleDoorClose);
    }

    void SetOpen(bool open, AudioKey key)
    {
        // Repeated calls while nothing changes (a carrier standing at the door) do nothing.
        if (_isOpen == open)
        {
            return;
        }

        _isOpen = open;
        var animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetBool("Open", open);
        }

        var castle = CTeamHelper.GetTeamCastle(Team);
        if (castle != null && castle.CastleAudioHelper != null)
        {
            Singleton<AudioManager>.Instance?.PlaySFX(key, castle.CastleAudioHelper.GetCastleSource());
        }
    }
}
