/*
 * Runs a siege weapon that a commander mounts to aim. Interact moves the player to PlayerRef,
 * links the Commander to this ballista, switches the local camera to map mode outside the tutorial
 * and spawns a team-tagged BallistaTarget indicator at the castle's default target. On every
 * client of the castle's team, Update fires when the local commander clicks while aiming and
 * CanFire is set. It starts the cooldown and asks the player's server object for the fire
 * animation and for a shot at the indicator's position. EndInteract undoes the aiming, the camera
 * change and the indicator, and Fire with CheckEnemy moves an arrow along _currentPath and damages
 * what is near where it lands.
 */
using UnityEngine;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using DG.Tweening;

public class Ballista : Item
{
    /// <summary>
    /// Set by Interact and cleared by EndInteract; while it is set, another Interact spawns no
    /// second indicator.
    /// </summary>
    public bool _isAiming;
    public Transform PlayerRef;

    Player _interactor;
    CharacterControl _cc;
    public GameObject CurrentIndicator;
    public LayerMask TargetLayer;
    public GameObject CurrentArrow;
    public GameObject ArrowRef;
    public Transform SpearRef;
    /// <summary>
    /// StartCoolDownTimer clears this flag for the length of the cooldown and then sets it again.
    /// </summary>
    public bool CanFire = true;
    public GameObject Head;

    [SerializeField]
    List<Vector3> _currentPath;


    public override void Update()
    {
        base.Update();

        if (CastleObj == null) return;
        // The check uses the local player's team, not the interactor's, so this runs on every
        // client of that team.
        if(Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team == CastleObj.Team)
        {
            PlayerType _type = Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Type;
            if (Input.GetButtonDown("Fire1") && CanFire && _isAiming && _type == PlayerType.Commander)
            {
                // Restarting the coroutine keeps only one cooldown timer running per shot.
                StopCoroutine("StartCoolDownTimer");
                StartCoroutine("StartCoolDownTimer");
                Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.GetComponentInChildren<CharacterAnimator>().TriggerAttack();

                // The first BallistaTarget of the castle's team becomes the aim point, which is
                // normally the indicator that Interact spawned.
                var target = FindObjectsOfType<BallistaTarget>().FirstOrDefault(x => x.Team == CastleObj.Team).gameObject.transform.position;
                Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.RequestFireBallistaAnimation();
                Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.RequestFireBallista(target);
            }
        }
    }

    public override void Interact(CharacterControl interactor)
    {
        _interactor = interactor.Player;
        _cc = interactor;

        //move the player to the ballista
        _interactor.transform.position = PlayerRef.transform.position;
        _interactor.transform.localRotation = PlayerRef.transform.rotation;

        if (_interactor.Type == PlayerType.Commander)
        {
            _cc.GetComponent<Commander>()._ballista = this;

            if (_interactor.isLocalPlayer)
            {
                if (Singleton<CPlayerHelper>.Instance.Game.GameType != GameTypes.Tutorial)
                {
                    Camera.main.GetComponent<CameraControl>().CanMove = false;
                    Camera.main.GetComponent<CameraControl>().SwitchMapMode();
                }

            }
        }

        if (!_isAiming)
        {
            _isAiming = true;
            var res = Resources.Load<GameObject>("Shared/GamePlay/BallistaTarget");
            // Team is written onto the loaded prefab before Instantiate, so the copy carries the
            // interactor's team.
            res.GetComponent<BallistaTarget>().Team = _cc.Player.Team;
            CurrentIndicator = Instantiate(res);
            // The indicator starts at the castle's default ballista target.
            var target = CTeamHelper.GetTeamCastle(CastleObj.Team).BallistaDefaultTarget;
            CurrentIndicator.transform.position = target.transform.position;
        }
    }

    public override void EndInteract()
    {
        base.EndInteract();

        if (_interactor != null && _interactor.Type == PlayerType.Commander)
        {
            _cc.GetComponent<Commander>()._ballista = null;
        }
        _isAiming = false;
        if (_interactor != null && _interactor.Type == PlayerType.Commander)
        {
            _cc.GetComponent<Commander>()._ballista = this;


            if (_interactor.isLocalPlayer)
            {
                if (Singleton<CPlayerHelper>.Instance.Game.GameType != GameTypes.Tutorial)
                {
                    Camera.main.GetComponent<CameraControl>().CanMove = true;
                    Camera.main.GetComponent<CameraControl>().SwitchMapMode();
                }

            }
        }
        // Skipped when no interactor or castle is set.
        if (_cc != null && CastleObj != null)
            _cc.CharacterAnimator.EndInteractionAnimation(CastleObj);
        _interactor = null;
        if (CurrentIndicator != null)
            Destroy(CurrentIndicator);
    }

    IEnumerator StartCoolDownTimer()
    {
        CanFire = false;
        var res = Instantiate(Resources.Load<GameObject>("Shared/Ui/TimerBar"), Singleton<UIManager>.Instance.PersistentPanel);
        res.transform.position = JallaRia.Utils.GetWorldPositionForUIObject(gameObject, UIPosition.Down);
        // The cooldown comes from the upgrade entry for the current level of the team's Ballista
        // castle object; for example, level 2 reads Upgrades[2].InteractionTime.
        XItem objectDecleration = GameScenario.GetObjectDecleration(XItemTypes.Ballista, CastleObj.Team);
        var ballCastleObj = FindObjectsOfType<CastleObject>().FirstOrDefault(x => x.Type == XItemTypes.Ballista && x.Team == CastleObj.Team);
        float duration = objectDecleration.Upgrades[ballCastleObj.Level].InteractionTime;
        res.GetComponent<TimerBar>().StartTimer(duration, transform);
        // Firing is enabled again 0.7 s after the timer bar's duration ends.
        yield return new WaitForSeconds(duration + 0.7f);
        CanFire = true;
    }

    public void Fire()
    {
        // Only one arrow flies at a time, and the OnComplete callback clears it.
        if (CurrentArrow != null) return;
        CurrentArrow = Instantiate(ArrowRef);
        CurrentArrow.transform.position = SpearRef.position;
        NetworkServer.Spawn(CurrentArrow);
        // The flight always takes 1.5 s at linear speed, however long the path is.
        CurrentArrow.transform.DOPath(_currentPath.ToArray(), 1.5f, PathType.Linear, PathMode.Full3D, resolution: 10).SetEase(Ease.Linear).OnComplete(() =>
        {
            CheckEnemy(CurrentArrow.transform);

            NetworkServer.Destroy(CurrentArrow);
            CurrentArrow = null;
        });
    }

    private void CheckEnemy(Transform t)
    {
        var results = Physics.OverlapSphere(t.position, 1f);
        // Hits are sorted nearest to the ballista first, and each Damageable within 1 unit of the
        // landing point takes 20 damage.
        results = results.OrderBy(x => Vector3.Distance(x.transform.position, this.transform.position)).ToArray();
        for (int i = 0; i < results.Length; i++)
        {
            var dmg = results[i].GetComponent<Damageable>();
            if (dmg != null)
            {
                dmg.TakeDamageAction(20, true);
            }
        }
    }
}
