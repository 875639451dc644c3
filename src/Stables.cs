/*
 * Item whose Start sets "Eat" on the horse's Animator without calling base.Start; Awake and Update
 * just call the base.
 */
using Mirror;
using UnityEngine;

public class Stables : Item
{
    [SerializeField] private GameObject _horse1;
    private Animator _anim1;

    public override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        _anim1 = _horse1.GetComponent<Animator>();
        _anim1.SetTrigger("Eat");
    }

    public override void Update()
    {
        base.Update();
    }
}
