/*
 * Lights the oven when a raw ore is put in and stops it when emptied, through the item put and
 * empty events hooked in Awake. isOn keeps TurnOn and TurnOff from repeating. EndProcess stops the
 * castle audio source only while it still holds the OvenPut clip, so another sound reusing that
 * source isn't cut.
 */
using System.Linq;
using DG.Tweening;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

public class Oven : Item
{
    [SerializeField] private ParticleSystem _particleSystem;
    private bool isOn;

    private AudioSource activeSource;
    
    public override void Awake()
    {
        base.Awake();
        _particleSystem.GetComponentInChildren<ParticleSystem>();
        _particleSystem.Stop();

        OnItemPut += TurnOn;
        OnItemEmpty += TurnOff;
    }

    public void TurnOn(ProductionGood pg)
    {
        if (!isOn)
        {
            // Lights only when the castle object holds exactly one local object and its Ore is
            // raw. A good put next to an existing one gives a count of 2 and doesn't light.
            if (CastleObj.LocalObjects.Objects.Count == 1
                && CastleObj.LocalObjects.Objects[0].Obj.GetComponent<Ore>().isRaw)
            {
                _particleSystem.Play();
                
                activeSource = CTeamHelper.GetTeamCastle(CastleObj.Team).CastleAudioHelper.GetCastleSource();
                Singleton<AudioManager>.Instance.PlaySFX(AudioKey.OvenPut, activeSource);

                isOn = true;
            }
        }
    }

    public void TurnOff(ProductionGood pg)
    {
        if (isOn)
        {
            _particleSystem.Stop();
            isOn = false;
        }
    }

    public override void EndProcess()
    {
        base.EndProcess();
        var clip = Singleton<AudioManager>.Instance._sfxAudioClips.FirstOrDefault(x => x.Key == AudioKey.OvenPut);
        if (clip != null && activeSource != null && activeSource.clip == clip)
        {
            Singleton<AudioManager>.Instance.Stop(activeSource);
        }
    }
}
