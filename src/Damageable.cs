/*
 * Applies damage to either a player or a unit on the same object. Awake binds TakeDamageAction to
 * the player path when isPlayer is set, or to the unit path otherwise, and callers invoke that
 * delegate. Health is written through the Network setters. At zero or below, death runs and the
 * GameObject is destroyed six seconds later by a coroutine.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class Damageable : MonoBehaviour
{
    
    public Unit unit;
    Player player;

    [SerializeField]
    bool isPlayer;

    public System.Action<float, bool> TakeDamageAction;

    void Awake()
    {
        if (isPlayer)
        {
            TakeDamageAction = PlayerTakeDamage;
            player = GetComponent<Player>();
           
        }
        else
            TakeDamageAction = TakeDamage;
        unit = GetComponent<Unit>();
    }

    [ContextMenu("Test Damage")]
    public void TestDamage()
    {
        PlayerTakeDamage(1000f);
    }

    /// <summary>
    /// Dead or explode-dead units ignore further hits, so Die runs only once from this path. For
    /// example, 30 health minus 50 gives -20, which calls Die.
    /// </summary>
    void TakeDamage(float amount, bool explode = false)
    {
        if (unit != null)
        {
            if (unit.State == UnitState.Dead || unit.State == UnitState.ExplodeDead)
            {
                return;
            }
        }

        if (unit == null)
            return;

        unit.NetworkHealth = unit.Health - amount;

        if (unit.Health <= 0f)
        {
            Die(explode);
        }
    }

    public void PlayerTakeDamage(float amount, bool explode = false)
    {
        // Only Commander players lose health; other player types ignore damage.
        if (player.Type != PlayerType.Commander)
        {
            return;
        }

        player.NetworkHealth = player.Health - amount;
        if (player.Health <= 0f)
        {
            PlayerDie();
        }
    }

    public void PlayerDie()
    {
        player.Die(player.PlayerId);
        // GameEnded fires with this player's team only the first time IsDead is set.
        if (!player.IsDead)
        {
            player.NetworkIsDead = true;
            EventManager.FireLocal<int>(LocalActionTypes.GameEnded, player.Team);
        }

        StartCoroutine("DestroyPlayer");
    }

    IEnumerator DestroyPlayer()
    {

        yield return new WaitForSeconds(6f);
        Destroy(gameObject);
    }

    public void Die(bool explode = false)
    {
        unit.Die(explode);

        StartCoroutine("DestroyMe");
    }

    /// <summary>
    /// The unit's OnDestroy callback runs just before the GameObject is removed, after the
    /// six-second wait.
    /// </summary>
    IEnumerator DestroyMe()
    {

        yield return new WaitForSeconds(6f);
        if (unit.Events.OnDestroy != null)
        {
            unit.Events.OnDestroy();
        }
        Destroy(gameObject);
    }
}
