/*
 * An Item whose interact, give, take and cancel calls all have empty bodies and do nothing.
 */
using DG.Tweening;
using Mirror;
using UnityEngine;

public class HammerContainer : Item
{
    public void CancelInteraction()
    {
    }

    public void GiveItem(Item item)
    {
    }

    public override void Interact(CharacterControl interactor)
    {
    }

    public void TakeItem(Item item)
    {
    }
}
