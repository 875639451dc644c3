/*
 * Records the interacting player and clears it on CancelInteraction; GiveItem and TakeItem have
 * empty bodies.
 */
using Mirror;
using UnityEngine;

public class Bench : Item
{
    Player _interactor;

    public void CancelInteraction() => _interactor = null;


    public void GiveItem(Item item)
    {
    }

    public override void Interact(CharacterControl interactor) => _interactor = interactor.Player;

    public void TakeItem(Item item)
    {
    }
}
