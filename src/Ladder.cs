/*
 * Moves a character up or down a ladder with a tween. Setting the interactor picks the direction
 * by comparing the character's height with the top point. It then places the player at the start,
 * disables its controller and tweens it to the end over two seconds, and the tween's completion
 * restores the controller. A separate ClimbingDone state, set after a final move to the pull
 * point, makes Update release the character.
 */
using DG.Tweening;
using UnityEngine;

public class Ladder : Item
{
    [SerializeField]
    private Transform _topPosition, _bottomPosition, _pullPosition;

    [SerializeField]
    private BoxCollider _topStepCollider;

    private Transform _startPos, _endPos;

    private const float _climbOffset = 1f;
    private const float _climbDuration = 2f;

    public bool isClimbingUp;

    [SerializeField]
    private ClimbState climbState;

    public override void SetInteractorCC(CharacterControl cc)
    {
        base.SetInteractorCC(cc);
        if (cc)
        {
            // Being within one unit of the top counts as being at the top. With the top at y 3, a
            // character at y 2.2 gives 3.2 and climbs down; at y 0 it gives 1 and climbs up.
            if (_interactorCC.transform.position.y + _climbOffset >= _topPosition.position.y)
            {
                _startPos = _topPosition;
                _endPos = _bottomPosition;
                isClimbingUp = false;
                // The direction feeds the animator's ClimbDirection float: -1 for down, 1 for up.
                SetClimb(-1);
                return;
            }
            _startPos = _bottomPosition;
            _endPos = _topPosition;
            isClimbingUp = true;
            SetClimb(1);
        }
    }

    public override void Update()
    {
        base.Update();
        if (climbState == ClimbState.ClimbingDone)
        {
            EndClimbInteraction();
        }
    }
    private void SetClimb(float direction)
    {
        // If any part is missing, the call ends before anything changes, leaving climbState as it
        // was.
        if (_interactorCC == null || _interactorCC.CharacterAnimator == null || _interactorCC._controller == null || _interactorCC.Player == null)
        {
            return;
        }

        _interactorCC.CharacterAnimator.Animator.SetFloat("ClimbDirection", direction);
        _interactorCC.CharacterAnimator.SetClimbState(true);
        // The controller stays off until the climb tween completes.
        _interactorCC._controller.enabled = false;

        Climb();
        climbState = ClimbState.Climbing;
    }

    public void Climb()
    {

        if (_interactorCC != null && _interactorCC.CharacterAnimator != null && _interactorCC.Player != null)
        {
            if (isClimbingUp)
            {
                // Going up starts at the bottom point; going down starts at the pull point, not at
                // _topPosition.
                _interactorCC.Player.transform.position = _bottomPosition.position;
                _interactorCC.Player.transform.rotation = _bottomPosition.rotation;
            }
            else
            {
                _interactorCC.Player.transform.position = _pullPosition.position;
                _interactorCC.Player.transform.rotation = _pullPosition.rotation;
            }
            // Busy stays set until EndClimbInteraction clears it.
            _interactorCC.Busy = true;
            _interactorCC.CharacterAnimator.SetClimbState(true);
            _interactorCC.Player.transform.DOMove(_endPos.position, _climbDuration).SetEase(Ease.Linear).OnComplete(() =>
                {
                    _interactorCC.CharacterAnimator.SetClimbState(false);
                    // Only the local player sends the Interact action's SecondEnd when the climb
                    // finishes.
                    if (_interactorCC.Player.isLocalPlayer)
                        Singleton<InputHelper>.Instance?.CallAction("Interact", IAT.SecondEnd);
                    _interactorCC._controller.enabled = true;
                });

        }
    }

    Vector3 finalPosition = new Vector3(0, 3.35f, 1.72f);

    System.Collections.IEnumerator EndClimbRoutine()
    {
        if (_interactorCC == null || _interactorCC.Player == null)
        {
            yield return null;
        }

        // One more second of movement to the pull point comes before the done state that lets
        // Update finish the climb.
        yield return _interactorCC.Player.transform.DOMove(_pullPosition.position, 1f).WaitForCompletion();
        climbState = ClimbState.ClimbingDone;
    }

    public override void Interact(CharacterControl cc = null)
    {
    }

    public void EndClimbInteraction()
    {
        if (_interactorCC != null && _interactorCC.Player != null && _interactorCC._controller != null)
        {
            _interactorCC.Busy = false;
            _interactorCC._controller.enabled = true;
            // Clearing the interactor only stores null; with null, SetInteractorCC skips all climb
            // setup.
            SetInteractorCC(null);
            climbState = ClimbState.NotClimbing;
        }
    }

    public void OnClimbEnded()
    {

    }

    private enum ClimbState
    {
        NotClimbing,
        Climbing,
        ClimbingDone
    }
}
