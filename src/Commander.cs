/*
 * Adds the commander role on top of CharacterControl. The player's war-zone and boost events drive
 * a team-coloured power-up effect, which plays only while the commander is in the war zone and a
 * minion is in range. On the local client, Start registers four direct input actions that request
 * an infantry, archer or cavalry minion or a siege weapon. Every request passes one shared
 * 0.6-second cooldown and, in tutorial games, the tutorial's unit limits. Only after that does it
 * shake its UI panel and send the request through the player.
 */
using DG.Tweening;
using Random = UnityEngine.Random;
using System.Collections;
using UnityEngine;
using Mirror;

public class Commander : CharacterControl
{
    [SerializeField] private Transform Spine;
    [SerializeField] private Transform Parent;
    [SerializeField] private ParticleSystem _powerUpExpansionRed;  
    [SerializeField] private ParticleSystem _powerUpExpansionBlue;
    private ParticleSystem _powerUpExpansion;
    /// <summary>
    /// One cooldown flag shared by all four requests, so any accepted request blocks the others as
    /// well.
    /// </summary>
    private bool _canAssing = true;
    /// <summary>
    /// Holds the latest war-zone state, which MinionInRange combines with minion range.
    /// </summary>
    private bool isCommanderOutside;
    public Ballista _ballista;


    public override void Start()
    {
        base.Start();
        // These subscriptions happen for every commander, but the effect is chosen only on the
        // local client.
        Player.OnWarzoneChanged += WarZoneChanged;
        Player.OnBoostActive += MinionInRange;

        if (Player.isLocalPlayer)
        {
            _ = Singleton<CustomInputManager>.Instance.isGamePadConnected;
            Singleton<InputHelper>.Instance.SetPlayerType(PlayerType.Commander);

            // Each action calls its method directly on input, with no release or second action and
            // no object required.
            var assignInfantry = new CustomInput
            {
                ActionName = "AssignInfantry",
                CallDirect = true,
                MainAction = RequestInfantry,
                HasRelase = false,
                ObjectRequired = false,
                RelaseAction = null,
                SecondActionOnStart = null,
                SecondActionStartTime = 0,
                SecondActionEndTime = 0,
                CancelAction = null
            };
            Singleton<CustomInputManager>.Instance.RegisterAction(assignInfantry);


            var assignArcher = new CustomInput
            {
                ActionName = "AssignArcher",
                CallDirect = true,
                MainAction = RequestArcher,
                HasRelase = false,
                RelaseAction = null,
                ObjectRequired = false,
                SecondActionOnStart = null,
                SecondActionStartTime = 0,
                SecondActionEndTime = 0,
                CancelAction = null
            };
            Singleton<CustomInputManager>.Instance.RegisterAction(assignArcher);



            var assignCavalry = new CustomInput
            {
                ActionName = "AssignCavalry",
                CallDirect = true,
                MainAction = RequestCavalry,
                HasRelase = false,
                RelaseAction = null,
                ObjectRequired = false,
                SecondActionOnStart = null,
                SecondActionStartTime = 0,
                SecondActionEndTime = 0,
                CancelAction = null
            };
            Singleton<CustomInputManager>.Instance.RegisterAction(assignCavalry);

            var orderSiegeWeapon = new CustomInput
            {
                ActionName = "OrderSiegeWeapon",
                CallDirect = true,
                MainAction = CreateSiegeWeapon,
                HasRelase = false,
                RelaseAction = null,
                ObjectRequired = false,
                SecondActionOnStart = null,
                SecondActionStartTime = 0,
                SecondActionEndTime = 0,
                CancelAction = null
            };
            Singleton<CustomInputManager>.Instance.RegisterAction(orderSiegeWeapon);

            // Team 0 uses the red effect and any other team the blue one. Remote commanders keep
            // null, so PlayPowerUpFX does nothing for them.
            _powerUpExpansion = Player.Team == 0 ? _powerUpExpansionRed : _powerUpExpansionBlue;
        }
    }

    void WarZoneChanged(bool inWarZone)
    {
        isCommanderOutside = inWarZone;
    }
    /// <summary>
    /// A minion in range while the commander is outside the war zone stops the effect, just like no
    /// minion in range.
    /// </summary>
    private void MinionInRange(bool isInRange)
    {
        PlayPowerUpFX(isInRange && isCommanderOutside);
    }
    public override void Update()
    {
        base.Update();
    }

    private void PlayPowerUpFX(bool play)
    {
        if (_powerUpExpansion == null) return;

        // Play is skipped if the effect is already running, which keeps it running; every false
        // request stops it.
        if (play && !_powerUpExpansion.isPlaying)
        {
            _powerUpExpansion.Play();
            return;
        }

        if (!play) _powerUpExpansion.Stop();
    }

    public void LateUpdate()
    {
    }

    /// <summary>
    /// Blocks new requests for 0.6 seconds. An archer request at 0 s makes an infantry request at
    /// 0.3 s be ignored, and one at 0.6 s be accepted.
    /// </summary>
    private IEnumerator AssingCheckRoutine()
    {
        _canAssing = false;
        yield return new WaitForSeconds(0.6f);
        _canAssing = true;
    }

    /// <summary>
    /// Checks the cooldown, then the tutorial limit. A request rejected by the tutorial does not
    /// start the cooldown.
    /// </summary>
    public void RequestInfantry()
    {
        if (!_canAssing) return;
        if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
        {
            if (!Singleton<TutorialHelper>.Instance.CheckLimitation(UnitTypes.Infantry))
            {
                return;
            }
        }
        // Starts the coroutine by its name, so renaming AssingCheckRoutine would break this call.
        StartCoroutine("AssingCheckRoutine");
        Singleton<UIManager>.Instance.RightPanel.InfantryPanel
            .DOShakeScale(0.3f, strength: .3f, vibrato: 10, randomness: 90f);
        Player.RequestAssignMinion(UnitTypes.Infantry);
    }
    
    public void RequestArcher()
    {
        if (!_canAssing) return;
        if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
        {
            if (!Singleton<TutorialHelper>.Instance.CheckLimitation(UnitTypes.Archer))
            {
                return;
            }
        }
        StartCoroutine("AssingCheckRoutine");
        Singleton<UIManager>.Instance.RightPanel.ArcherPanel
            .DOShakeScale(0.3f, strength: .3f, vibrato: 10, randomness: 90f);
        Player.RequestAssignMinion(UnitTypes.Archer);
    }

    /// <summary>
    /// Follows the same order as RequestInfantry, using the cavalry limit and panel.
    /// </summary>
    public void RequestCavalry()
    {
        if (!_canAssing) return;
        if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
        {
            if (!Singleton<TutorialHelper>.Instance.CheckLimitation(UnitTypes.Cavalry))
            {
                return;
            }
        }
        StartCoroutine("AssingCheckRoutine");
        Singleton<UIManager>.Instance.RightPanel.CavalryPanel
            .DOShakeScale(0.3f, strength: .3f, vibrato: 10, randomness: 90f);
        Player.RequestAssignMinion(UnitTypes.Cavalry);
    }
    
    /// <summary>
    /// Uses the same cooldown and tutorial check, but sends a siege-weapon request instead of a
    /// minion assignment.
    /// </summary>
    public void CreateSiegeWeapon()
    {
        if (!_canAssing) return;
        if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
        {
            if (!Singleton<TutorialHelper>.Instance.CheckLimitation(UnitTypes.SiegeWeapon))
            {
                return;
            }
        }
        StartCoroutine("AssingCheckRoutine");
        Singleton<UIManager>.Instance.RightPanel.SiegeWeaponPanel
            .DOShakeScale(0.3f, strength: .3f, vibrato: 10, randomness: 90f);
        Player.RequestSiegeWeapon();
    }
}
