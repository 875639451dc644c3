using UnityEngine;

/// <summary>
/// Aiming marker of a team's ballista; the ballista fires at the position of its own team's marker.
/// While it shows (its team's Commander aims in map mode), the movement axes steer it over the ground,
/// within SettingsHelper.BallistaRange of its team's ballista.
/// </summary>
public class BallistaTarget : MonoBehaviour
{
    public int Team;
    public float Speed;

    private void Update()
    {
        var player = Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject;
        if (player == null || player.Team != Team || player.Type != PlayerType.Commander)
        {
            return;
        }

        var ballista = CTeamHelper.GetCastleObject(Team, XItemTypes.Ballista).transform.position;
        var position = transform.position + JallaRia.Utils.GetInputDirection() * Speed * Time.deltaTime;
        transform.position = ballista + Vector3.ClampMagnitude(position - ballista, Singleton<SettingsHelper>.Instance.BallistaRange);
    }
}
