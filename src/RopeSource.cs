/*
 * Item remembering the Player of the last interacting character until CancelInteraction clears it.
 */
using UnityEngine;
using Mirror;

public class RopeSource : Item
{
	private Player _interactor;

	public void CancelInteraction()
	{
        _interactor = null;
	}

    public override void Interact(CharacterControl interactor)
    {
        base.Interact(interactor);
        this._interactor = interactor.Player;
    }
}
