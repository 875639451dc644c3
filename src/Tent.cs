/*
 * Item whose Interact and EndInteract have empty bodies, so interacting skips all of Item's
 * handling. Awake, Start and EndProcess only call the base.
 */
using UnityEngine;

public class Tent : Item
{
    [SerializeField] private ParticleSystem particleSystemRight;
    [SerializeField] private ParticleSystem particleSystemLeft;
    private ProductionGood productionGood;
    public override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
    }

    public override void Interact(CharacterControl cc)
    {

    }

    public override void EndInteract()
    {
    }

    public override void EndProcess()
    {
        base.EndProcess();
    }
}
