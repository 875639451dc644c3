/*
 * Plays the water-cooling stage of an upgraded mold. SetDefaults, called from Mold.Awake, records
 * the in-mold water's starting world Y and hides it. OnWaterPour stops the mold's particles, sinks
 * the lava plane to InitLavaPos over 0.3 s and shows the water. The water rises 0.1 above its
 * start in 0.2 s, then moves to world Y 0.5 over 4.6 s. OnReset kills that sequence and restores
 * both water objects and the start height.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class MoldWater : MonoBehaviour
{
    [SerializeField] private GameObject _waterInContainer;
    [SerializeField] private GameObject _waterInMold;
    private Mold _mold;
    
    private float _topPos;
    /// <summary>
    /// An absolute world Y, not an offset from _topPos.
    /// </summary>
    private float _endVal = .5f;
    private float _soakDuration = 4.6f;
    private float _riseDuration = 0.2f;
    private float _riseHeight = .1f;
    private float _lavaDownDuration = 0.3f;
    
    private Sequence _pourSequence;

    /// <summary>
    /// Must run before OnWaterPour or OnReset, which both use _mold and _topPos.
    /// </summary>
    public void SetDefaults(Mold mold)
    {
        _topPos = _waterInMold.transform.position.y;
        _mold = mold;
        _waterInMold.SetActive(false);
    }

    public void OnWaterPourDone()
    {
        _waterInContainer.SetActive(false);
    }

    public void OnWaterPour()
    {
        StartCoroutine("LavaPlaneDown");
        _mold._particleSystem.Stop();
        _waterInMold.SetActive(true);
        WaterPlaneDown();
    }
    
    private void WaterPlaneDown()
    {
        _pourSequence = DOTween.Sequence();
        
        _pourSequence.Append(
                _waterInMold.transform.DOMoveY(_topPos + _riseHeight, _riseDuration)
            )
            .Append(
                _waterInMold.transform.DOMoveY(_endVal, _soakDuration)
            );
        
        _pourSequence.Play();
    }

    private IEnumerator LavaPlaneDown()
    {
        yield return _mold._lavaPlane.transform.DOMoveY(_mold.InitLavaPos, _lavaDownDuration)
            .WaitForCompletion();
    }

    public void OnReset()
    {
        DOTween.Kill(_pourSequence);
        _waterInContainer.SetActive(true);
        _waterInMold.SetActive(false);
        var position = _waterInMold.transform.position;
        _waterInMold.transform.position = new Vector3(position.x, _topPos, position.z);
    }
    
    public void PlayPourSFX()
    {
        // The team comes from the parent Item's castle object, and the sound plays on that team
        // castle's shared source.
        var oreSource = CTeamHelper.GetTeamCastle(GetComponentInParent<Item>().CastleObj.Team)
            .CastleAudioHelper.GetCastleSource();
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.OreMelt, oreSource);
    }
}
