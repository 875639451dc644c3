/*
 * Item whose Interact is empty, skipping Item's interaction handling, while Update, Take and
 * EndInteract call the base. Awake subscribes an empty OnPut handler to OnItemPut and caches the
 * Animator on this GameObject.
 */
using DG.Tweening;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;

public class TorcheSource : Item
{
    private AudioSource activeSource;
    private Animator _animator;
    private bool isEmpty;

    private const float _duration = 1f;
    private const int _jumpStrength = 40;
    private const int _vibrato = 10;
    private const int _randomness = 0;
    private const float _jumpHeight = 0.5f;
    private const int _numJumps = 1;

    private GameObject ProgressionSlider;


    public override void Awake()
    {
        base.Awake();
        OnItemPut += OnPut;
        _animator = GetComponent<Animator>();
    }

    public void OnPut(ProductionGood pg)
    {
    }

    public override void Update()
    {
        base.Update();
    }

    public override void Take()
    {
        base.Take();
    }

    public override void Interact(CharacterControl cc)
    {
    }

    public override void EndInteract()
    {
        base.EndInteract();
    }
}
