/*
 * A lever item whose interaction fires the handle's Pull trigger and the trap door's Open trigger
 * together, then plays the character's lever animation and the lever sound on the team castle's
 * audio source.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

public class DisposeLever : Item
{
	[SerializeField] private GameObject _handle, _leftDoor, _rightDoor;

	private Animator _handleAnimator, _trapDoorAnimator;

	public override void Start()
	{
		_handleAnimator = _handle.GetComponent<Animator>();
		// The trap-door Animator is found on the right door or one of its parents.
		_trapDoorAnimator = _rightDoor.transform.GetComponentInParent<Animator>();
	}


	public void Pull()
	{
		_handleAnimator.SetTrigger("Pull");
		_trapDoorAnimator.SetTrigger("Open");
	}

	public override void Interact(CharacterControl cc = null)
	{
		Pull();
		// The base Interact is not called, so the generic interact sound does not play here.
		cc.CharacterAnimator.PullLever();

		var source = CTeamHelper.GetTeamCastle(this.CastleObj.Team).CastleAudioHelper.GetCastleSource();
		Singleton<AudioManager>.Instance.PlaySFX(AudioKey.LeverPull, source);
	}
}
