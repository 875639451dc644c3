using System;
using UnityEngine;

/// <summary>
/// One entry of AudioManager's clip table: the sound played for an AudioKey. It converts to its
/// AudioClip, so an entry can be compared with the clip an AudioSource is playing.
/// </summary>
[Serializable]
public class SfxClip
{
    public AudioKey Key;
    public AudioClip Clip;

    public static implicit operator AudioClip(SfxClip sfxClip)
    {
        return sfxClip?.Clip;
    }
}
