/*
 * Moves and animates a player character and chooses what it can interact with. Awake and Start
 * keep the character busy for two seconds. Start then subscribes to local game events, and on the
 * local client it registers with the input helper and moves to the team's first spawn point. Each
 * frame, Update stops early when the game has ended, the player is stunned, the player is buying
 * or the character is busy. Otherwise it highlights the nearest interactable or friendly minion,
 * moves the local character from input, and works out remote players' speed from how far they
 * moved. The Busy flag is shared state: sell and upgrade requests, process hooks and server error
 * responses all set or clear it.
 */
using DG.Tweening;
using Mirror;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Animator))]
public class CharacterControl : MonoBehaviour
{
    public CharacterAnimator CharacterAnimator;
    public GamePlayer Player;
    public Transform HandRef;
    public XItem CarryingGood;
    public ProductionGood CarryingObject;
    /// <summary>
    /// While true, Update skips movement and highlighting, and sell and upgrade requests are
    /// ignored.
    /// </summary>
    public bool Busy;
    public CharacterHelper CH;
    public CharacterController _controller;
    public float _destroyOreDelay;
    public GameObject dummyBox;
    public bool canMoveZoomedOut;

    private float _speed;
    private string _oldAssetId = "";
    private Vector3 _velocity;
    /// <summary>
    /// Position from the previous frame, used to estimate the speed of remote characters, which are
    /// not driven by input here.
    /// </summary>
    private Vector3 _prevPos;
    private CameraControl camControl;
    [SerializeField] private GameObject characterIndicatorRed;
    [SerializeField] private GameObject characterIndicatorBlue;
    public void Awake()
    {
        Busy = true;
    }
    /// <summary>
    /// CH.Init needs this component, and Player must be found before canMoveZoomedOut and the
    /// local-player block read it.
    /// </summary>
    public virtual void Start()
    {
        CharacterAnimator = GetComponent<CharacterAnimator>();
        camControl = Camera.main.GetComponent<CameraControl>();
        _controller = GetComponentInParent<CharacterController>();
        CH = GetComponentInParent<CharacterHelper>();
        CH.Init(this);
        Player = GetComponentInParent<GamePlayer>();
        canMoveZoomedOut = Player.Type == PlayerType.Commander;
        EventManager.SubscribeLocal<GameResponse>(LocalActionTypes.Error, OnError);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.FireBallista, OnFireBallista);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.Slap, SlappingAction);
        EventManager.SubscribeLocal<string>(LocalActionTypes.StunEnded, GatherSelf);
        EventManager.SubscribeLocal<int>(LocalActionTypes.GameEnded, OnGameEnded);
        // Clears the Busy flag that Awake set, two seconds later, whatever else happened in that
        // time.
        DOVirtual.DelayedCall(2, () =>
        {
            Busy = false;
        });
        if (Player.isLocalPlayer)
        {
            Singleton<InputHelper>.Instance.CharacterControl = this;

            CharacterAnimator.SetIdle();
            Castle castle = CTeamHelper.GetTeamCastle(Player.Team);
            Player.transform.position = castle.PlayerSpawnPoints[0].position;
            (Player.Team == 0 ? characterIndicatorRed : characterIndicatorBlue).SetActive(true);
        }

    }

    /// <summary>
    /// A failed request of one of the listed types unlocks the character so the player can act
    /// again. A failed movement request also clears the local carry flag.
    /// </summary>
    private void OnError(GameResponse response)
    {
        if(response.RequestType == RequestType.Upgrade || response.RequestType == RequestType.Interact || response.RequestType == RequestType.Sell || response.RequestType == RequestType.Repair || response.RequestType == RequestType.Climb || response.RequestType == RequestType.Pick || response.RequestType == RequestType.Put || response.RequestType == RequestType.WearMinion || response.RequestType == RequestType.Movement || response.RequestType == RequestType.Interact)
        {
            Busy = false;
        }
        if(response.RequestType == RequestType.Movement)
        {
            Player.LocalCarry = false;
        }
    }

    private void OnGameEnded(int team)
    {
        CharacterAnimator.SetIdle();
    }

    public void OnFireBallista(PlayerAction response)
    {
        var ballistaAudioSource = CTeamHelper.GetTeamCastle(Player.Team).CastleAudioHelper.GetCastleSource();

        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.BallistaFire, ballistaAudioSource);
    }

    /// <summary>
    /// Both branches can run for the same action. The acting player plays the slap and the target
    /// plays being slapped, each after a reset to idle.
    /// </summary>
    public void SlappingAction(PlayerAction action)
    {
        if(action.PlayerId == Player.PlayerId)
        {
            CharacterAnimator.SetIdle();
            CharacterAnimator.Slap();
        } 
        if(action.OtherPlayerID == Player.PlayerId)
        {
            CharacterAnimator.SetIdle();
            CharacterAnimator.GetSlapped();
        }
    }

    public void GatherSelf(string playerId)
    {
        if(playerId == Player.PlayerId)
        {
            CharacterAnimator.GatherSelf();
        }
    }

    /// <summary>
    /// Busy is set only inside the callback given to SendRequest, so the character is not locked
    /// here directly.
    /// </summary>
    public void SellActionStarted()
    {
        if (Player.IsCarrying || Busy)
            return;

        Player.SendRequest(RequestType.Sell, OH.ActiveCastleObject(), null, () =>
        {
            Busy = true;
        });
    }

    public void UpgradeActionStarted()
    {
        if (Player.IsCarrying || Busy)
            return;

        Player.SendRequest(RequestType.Upgrade, OH.ActiveCastleObject(), null, () =>
        {
            Busy = true;
        });
    }

    public virtual void Update()
    {

        if (!CharacterAnimator || !CharacterAnimator.Animator)
            return;
        
        if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.GameData.IsGameEnded)
            return;

        if (Player.IsStunned)
            return;

        if (Singleton<UIManager>.Instance != null && Singleton<UIManager>.Instance.isBuying && Player.isLocalPlayer)
            return;

        if (Busy || Player.IsInteracting)
            return;

        // Highlighting and the selected object update only for the local player, and not while the
        // helper reports an action in progress.
        if (!CH.InProgress && (Player.isLocalPlayer))
        {
            OH.Set(GetObjects());
        }

        _speed = Player.MoveSpeed;

        Vector3 inputDir = JallaRia.Utils.GetInputDirection();

        // Velocity is the input direction times speed, and the clamp keeps it at most speed. For
        // example, an input of length 1.4 at speed 5 gives 7, which is clamped to 5.
        _velocity = inputDir * _speed;
        float change = 0;

        if (Player.isLocalPlayer)
        {
            _controller.SimpleMove(Vector3.ClampMagnitude(_velocity, _speed));
        } else {
            // Remote speed is distance per second since the last frame. For example, 0.1 units in
            // 0.02 s gives 5.
            change = Vector3.Distance(transform.position, _prevPos) / Time.deltaTime;
        }

        _prevPos = transform.position;

        float speed = Vector3.Magnitude(_controller.velocity);


        // Local characters animate from the controller's actual velocity and remote ones from the
        // measured change.
        CharacterAnimator.SetSpeed(Player.isLocalPlayer ? speed : change);





        if (inputDir != Vector3.zero && Player.isLocalPlayer)
            FaceToDirection(inputDir);

    }
    /// <summary>
    /// While an item is held, its dummy follows the point where the placement ray hits.
    /// </summary>
    private void FixedUpdate()
    {
        if (Player.HeldItem)
        {
            var RayResult = GetPlacementRay();
            Player.HeldItem.MoveDummy(RayResult);
        }
    }
    /// <summary>
    /// Looks in a sphere centred ObjectPickUpDistance in front of the player, with half that
    /// radius. A distance of 2 covers 1 to 3 units ahead. Other characters' role layers count as
    /// targets, but this object and its player are left out.
    /// </summary>
    private GameObject GetObjects()
    {
        var allColliders = Physics.OverlapSphere(Player.transform.position + Player.transform.forward * (Singleton<SettingsHelper>.Instance.ObjectPickUpDistance), Singleton<SettingsHelper>.Instance.ObjectPickUpDistance / 2f);

        allColliders = allColliders.Where(x =>
            x.gameObject.layer == JallaRia.Utils.ToLayer(Singleton<SettingsHelper>.Instance.InteractableLayer) ||
            x.gameObject.layer == JallaRia.Utils.ToLayer(Singleton<SettingsHelper>.Instance.PlayerRoleLayers[0]) ||
            x.gameObject.layer == JallaRia.Utils.ToLayer(Singleton<SettingsHelper>.Instance.PlayerRoleLayers[1]) ||
            x.gameObject.layer == JallaRia.Utils.ToLayer(Singleton<SettingsHelper>.Instance.PlayerRoleLayers[2])).ToArray();

        allColliders = allColliders.Where(x => x.gameObject != gameObject && x.gameObject != Player.gameObject).ToArray();

        allColliders = allColliders.OrderBy(x => Vector3.Distance(x.transform.position, Player.transform.position)).ToArray();

        OutlineContainer[] Objs = FindObjectsOfType<OutlineContainer>();
        // Turns off every outline first, so only the nearest candidate found below stays lit.
        foreach (OutlineContainer C in Objs)
        {
            C.GetComponent<OL.Outline>().enabled = false;
        }
        if (allColliders.Length > 0)
        {
            if(allColliders[0].GetComponentInChildren<OL.Outline>() == null)
            {
                var outl = allColliders[0].GetComponent<OL.Outline>();
                if(outl != null)
                {
                    outl.enabled = true;
                }
            } else {
                allColliders[0].GetComponentInChildren<OL.Outline>().enabled = true;
            }
            return allColliders[0].gameObject;
        }

        // With no interactable in reach, the nearest minion of the player's own team is tried
        // instead.
        return GetMinion();
    }

    public void OnDrawGizmos()
    {
        // Draws a sphere at the same centre, with the full ObjectPickUpDistance as radius, the
        // radius GetMinion uses.
        if (Player != null)
            Gizmos.DrawWireSphere(Player.transform.position + Player.transform.forward * (Singleton<SettingsHelper>.Instance.ObjectPickUpDistance), Singleton<SettingsHelper>.Instance.ObjectPickUpDistance);
    }

    public void SetBusy(bool isActive)
    {
        if (isActive)
            CharacterAnimator.SetIdle();
        Busy = isActive;
    }

    /// <summary>
    /// Uses the full pick-up distance as radius, and only the own team's layer. Its outline is lit
    /// the same way as in GetObjects: the outline on a child first, otherwise the one on the
    /// collider's own object.
    /// </summary>
    public GameObject GetMinion()
    {
        var allColliders = Physics.OverlapSphere(Player.transform.position + Player.transform.forward * (Singleton<SettingsHelper>.Instance.ObjectPickUpDistance), Singleton<SettingsHelper>.Instance.ObjectPickUpDistance);

        allColliders = allColliders.Where(x => x.gameObject.layer == JallaRia.Utils.ToLayer(Singleton<SettingsHelper>.Instance.TeamLayers[Player.Team])).ToArray();

        allColliders = allColliders.OrderBy(x => Vector3.Distance(x.transform.position, Player.transform.position)).ToArray();
        if (allColliders.Length > 0)
        {
            if (allColliders[0].GetComponentInChildren<OL.Outline>() == null)
            {
                var outl = allColliders[0].GetComponent<OL.Outline>();
                if (outl != null)
                {
                    outl.enabled = true;
                }
            }
            else
            {
                allColliders[0].GetComponentInChildren<OL.Outline>().enabled = true;
            }
            return allColliders[0].gameObject;
        }
        return null;
    }

    private Vector3 GetPlacementRay()
    {
        RaycastHit hit;
        // The ray points along forward times 2 plus down. With forward (0,0,1) the direction is
        // (0,-1,2), so the ray moves 2 units ahead for each unit it drops.
        Physics.Raycast(new Ray(Player.transform.position, Player.transform.forward * 2 + Vector3.down), out hit, Mathf.Infinity);
        return hit.point;
    }

    public void DestroyDummyBox()
    {
        Destroy(dummyBox);
    }

    public void Move(Vector3 destination)
    {
        _controller.Move(destination);
    }
    public void SimpleMove(Vector3 destination)
    {
        _controller.SimpleMove(destination);
    }

    public void FaceToDirection(Vector3 dir)
    {
        // Carrying divides rotation speed by 6. With RotationSpeed 12 and deltaTime 0.02, a
        // carrier turns 4% of the remaining angle per frame.
        var movementSpeed = Player.IsCarrying ? Player.RotationSpeed/6 : Player.RotationSpeed;
        Player.transform.rotation = Quaternion.Slerp(Player.transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * movementSpeed);
    }

    public void CarryItem(CastleObject obj)
    {
        // Setting HeldItem makes FixedUpdate start moving the item's dummy.
        Player.HeldItem = obj.ItemObj;

        GameObject prefab = Resources.Load("Shared/GamePlay/Box") as GameObject;
        // The box is kept in dummyBox so that DestroyDummyBox can remove it later.
        dummyBox = Instantiate(prefab, HandRef);
        obj.ItemObj.CarryObject();
    }

    public void ProcessStart(CastleObject o)
    {
        Busy = true;
    }

    /// <summary>
    /// Takes no arguments, locks the character through ProcessStart and passes no castle object.
    /// </summary>
    public void _ProcessStart()
    {
        ProcessStart(null);
    }

    public void ProcessEnd(CastleObject o)
    {
        
    }

    /// <summary>
    /// Destroys everything parented under the hand and under the animator's pour pose. ProcessEnd
    /// is empty, so Busy stays as it was.
    /// </summary>
    public void _ProcessEnd()
    {
        foreach (Transform tr in HandRef)
        {
            Destroy(tr.gameObject);
        }

        foreach (Transform tr in CharacterAnimator._pourPose)
        {
            Destroy(tr.gameObject);
        }

        ProcessEnd(null);
    }
}
