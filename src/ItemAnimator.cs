/*
 * Plays small hop tweens, particles and an upgrade sound for an item. A carry uses a 0.2-high hop,
 * while drop and upgrade share AnimateJump with a 0.5-high hop; each hop lasts 0.1 seconds. A drop
 * adds carry particles when they are assigned, and an upgrade adds upgrade particles and the
 * upgrade sound after a short delay.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class ItemAnimator : MonoBehaviour
{
    [SerializeField]
    ParticleSystem _carryParticles;
    [SerializeField]
    ParticleSystem _upgradeParticles;

    float _CarryjumpPower = 0.2f;
    int _CarrynumJumps = 1;
    float _CarryjumpDuration = 0.1f;
    float _DropjumpPower = 0.5f;
    int _DropnumJumps = 1;
    float _DropjumpDuration = 0.1f;

    public void AnimateCarry()
    {
        transform.DOLocalJump(transform.localPosition, _CarryjumpPower, _CarrynumJumps, _CarryjumpDuration);
    }

    public void AnimateDrop()
    {
        AnimateJump();
        if (_carryParticles == null) return;
        _carryParticles.Play();
    }

    public void AnimateUpgrade()
    {
        // The coroutine is started by name, so the string must match the coroutine method's name
        // exactly.
        StartCoroutine("UpgradeRoutine");
    }

    IEnumerator UpgradeRoutine()
    {
        yield return new WaitForSeconds(0.05f);
        AnimateJump();
        _upgradeParticles.Play();

        var item = this.GetComponent<Item>();
        // The sound plays through the owning castle's audio source, found from the Item on this
        // same object.
        AudioSource source = CTeamHelper.GetTeamCastle(item.CastleObj.Team).CastleAudioHelper.GetCastleSource();
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.Upgrade, source);
    }

    private void AnimateJump()
    {
        var mySequence = DOTween.Sequence();
        mySequence.Join(transform.DOLocalJump(transform.localPosition, _DropjumpPower, _DropnumJumps, _DropjumpDuration));

        mySequence.Play();
    }

    private void PlayUpgradeSFX()
    {
        if (this.GetComponent<Item>() != null)
        {
            AudioSource source = CTeamHelper.GetTeamCastle(this.GetComponent<Item>().CastleObj.Team).CastleAudioHelper.GetCastleSource();
            StartCoroutine(PlayUpgradeSFXAtLowVolume(source));
        }
    }

    private IEnumerator PlayUpgradeSFXAtLowVolume(AudioSource source)
    {
        // Volume is lowered to 0.1 for three seconds, then set to 1 rather than to the value it
        // had before.
        source.volume = 0.1f;
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.Upgrade, source);
        yield return new WaitForSeconds(3f);
        source.volume = 1;

    }
}
