/*
 * Disposes of goods put into the trash. Each put good plays the "Dispose" trigger and a one-second
 * shake, shrink and hop tween, and the pile object is shown. The pile is hidden and the empty
 * sound played once the castle object stores nothing, checked on Take and every frame while it is
 * busy. isEmpty stops that per-frame check from repeating the sound. Interact creates a circular
 * progress slider on the main canvas bound to the castle object, and EndInteract destroys it.
 */
using System.Collections;
using DG.Tweening;
using Mirror;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class Trash : Item
{
    [SerializeField] private GameObject _trashObject;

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
        _trashObject.SetActive(false);
    }
    
    public void OnPut(ProductionGood pg)
    {
        // Started by name with pg as its argument; a new tween starts for each good, even while
        // the pile is already shown.
        StartCoroutine("DisposeRoutine", pg);
        if(!_trashObject.activeInHierarchy)
        {
            isEmpty = false;
            _trashObject.SetActive(true);
        }
    }

    private IEnumerator DisposeRoutine(ProductionGood pg)
    {
        _animator.SetTrigger("Dispose");

        // Joined tweens run together for 1 s: shake rotation at strength 40 with vibrato 10, scale
        // down to 0.1, and one 0.5-high jump landing where it started.
        yield return DOTween.Sequence()
            .Join(pg.transform.DOShakeRotation(_duration, _jumpStrength, _vibrato, _randomness))
            .Join(pg.transform.DOScale(0.1f, _duration))
            .Join(pg.transform.DOJump(pg.transform.position, _jumpHeight, _numJumps, _duration))
            .Play()
            .WaitForCompletion();
    }
    
    public override void Update()
    {
        base.Update();

        // While busy and not yet empty, OnEmpty runs every frame until the stored count reaches 0.
        if (CastleObj.IsBusy && !isEmpty)
        {
            OnEmpty();
        }
    }
    
    public override void Take()
    {
        base.Take();
        OnEmpty();
    }
    
    public void OnEmpty()
    {
        // Nothing happens while objects remain stored, so isEmpty stays false and the per-frame
        // check keeps running.
        if (CastleObj.StoredObjects.Count <= 0)
        {
            _trashObject.SetActive(false);
            PlayEmptyTrashSFX();
            isEmpty = true;
        }
    }

    /// <summary>
    /// Base Interact isn't called; only the slider is created.
    /// </summary>
    public override void Interact(CharacterControl cc)
    {
        SetSlider();
    }

    public override void EndInteract()
    {
        base.EndInteract();
        DestroySlider();
    }

    private void SetSlider()
    {
        var prefab = Resources.Load<GameObject>("Shared/UI/TrashSlider");
        ProgressionSlider = Instantiate(prefab,
            Singleton<SettingsHelper>.Instance.mainCanvas.transform);
        ProgressionSlider.GetComponent<CircularSlider>().Init(CastleObj);
    }


    private void DestroySlider()
    {
        Destroy(ProgressionSlider);
    }
    
    public void PlayEmptyTrashSFX()
    {
        activeSource = CTeamHelper.GetTeamCastle(CastleObj.Team).CastleAudioHelper.GetCastleSource();
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.TrashEmpty, activeSource);
    }
}
