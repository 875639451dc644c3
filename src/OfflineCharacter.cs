/*
 * Once StartAnimation is called, waits a random 8 to 12 seconds, fires one of the Animator
 * triggers Anim1 to Anim3 at random, then repeats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OfflineCharacter : MonoBehaviour
{
    #region Private variables
    Animator _animator;
    float _currentSecond;
    int _anim;
    float _minSecond = 8f;
    float _maxSecond = 12f;
    #endregion
    #region Unity LifeCycle
    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    private void Start()
    {
    }
    #endregion
    #region Public functions
    public void StartAnimation()
    {
        RandomizeAnimation();
    }
    #endregion
    #region Utility  
    void RandomizeAnimation()
    {
        _currentSecond = UnityEngine.Random.Range(_minSecond, _maxSecond);
        // Integer Range excludes its maximum, so _anim is 1, 2 or 3.
        _anim = UnityEngine.Random.Range(1, 4);
        StartCoroutine("AnimationRoutine");
    }
    IEnumerator AnimationRoutine()
    {
        yield return new WaitForSeconds(_currentSecond);
        _animator.SetTrigger("Anim" + _anim);
        // Rerolls the delay and trigger and starts a new coroutine, which keeps the cycle going.
        RandomizeAnimation();
    }

    #endregion
}
