using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays the clip of an AudioKey on a given source through the castle SFX, war or UI mixer group,
/// and keeps the music, SFX and UI volumes, saved as slider values (0 to 1) in PlayerPrefs.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
    public List<SfxClip> _sfxAudioClips = new List<SfxClip>();

    [SerializeField] private AudioMixer _mixer;
    [SerializeField] private AudioMixerGroup _sfxGroup;
    [SerializeField] private AudioMixerGroup _warGroup;
    [SerializeField] private AudioMixerGroup _uiGroup;
    [SerializeField] private AudioSource _uiSource;

    void Start()
    {
        // The mixer starts at the saved volumes.
        SetMusicVolume(GetSavedVolume(MixerKeys.MusicMixerKey));
        SetSFXVolume(GetSavedVolume(MixerKeys.SFXMixerKey));
        SetUIVolume(GetSavedVolume(MixerKeys.UIMixerKey));
    }

    /// <summary>
    /// Castle sounds. The source's clip is replaced, so a castle audio helper can stop it by key.
    /// </summary>
    public void PlaySFX(AudioKey key, AudioSource source)
    {
        Play(key, source, _sfxGroup);
    }

    /// <summary>
    /// Sounds of the battlefield outside the castles.
    /// </summary>
    public void PlayWarSFX(AudioKey key, AudioSource source)
    {
        Play(key, source, _warGroup);
    }

    public void PlayUISFX(AudioKey key)
    {
        if (_uiSource == null)
        {
            _uiSource = gameObject.AddComponent<AudioSource>();
        }

        Play(key, _uiSource, _uiGroup);
    }

    public void Stop(AudioSource source)
    {
        if (source != null)
        {
            source.Stop();
        }
    }

    /// <summary>
    /// The slider value last set for that mixer key; full volume when none was saved.
    /// </summary>
    public float GetSavedVolume(MixerKeys key)
    {
        return PlayerPrefs.GetFloat(key.ToString(), 1f);
    }

    public void SetMusicVolume(float value)
    {
        SetVolume(MixerKeys.MusicMixerKey, value);
    }

    public void SetSFXVolume(float value)
    {
        // The castle, war and enemy castle groups follow the SFX slider.
        SetVolume(MixerKeys.SFXMixerKey, value);
        SetVolume(MixerKeys.CastleSFXMixerKey, value);
        SetVolume(MixerKeys.WarSceneSFXMixerKey, value);
        SetVolume(MixerKeys.EnemyCastleMixerKey, value);
    }

    public void SetUIVolume(float value)
    {
        SetVolume(MixerKeys.UIMixerKey, value);
    }

    void Play(AudioKey key, AudioSource source, AudioMixerGroup group)
    {
        var clip = _sfxAudioClips.FirstOrDefault(x => x.Key == key);
        if (source == null || clip == null || clip.Clip == null)
        {
            return;
        }

        if (group != null)
        {
            source.outputAudioMixerGroup = group;
        }

        source.clip = clip;
        source.Play();
    }

    void SetVolume(MixerKeys key, float value)
    {
        value = Mathf.Clamp01(value);
        PlayerPrefs.SetFloat(key.ToString(), value);
        // The mixer takes decibels: slider 1 is 0 dB, slider 0 is silence (-80 dB).
        if (_mixer != null)
        {
            _mixer.SetFloat(key.ToString(), value > 0.0001f ? 20f * MathF.Log10(value) : -80f);
        }
    }
}
