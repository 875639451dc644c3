using System.Linq;
using UnityEngine;

/// <summary>
/// Holds a castle's audio sources: the castle-interior source for the work sounds inside the
/// castle, and the war source for sounds heard from the enemy castle.
/// </summary>
public class CastleAudioHelper : MonoBehaviour
{
    [SerializeField] private AudioSource _castleSource;
    [SerializeField] private AudioSource _warSource;

    public AudioSource GetCastleSource()
    {
        if (_castleSource == null)
        {
            _castleSource = gameObject.AddComponent<AudioSource>();
        }

        return _castleSource;
    }

    public AudioSource GetWarSource()
    {
        if (_warSource == null)
        {
            _warSource = gameObject.AddComponent<AudioSource>();
        }

        return _warSource;
    }

    /// <summary>
    /// Stops the castle source if it is playing the clip of that key, so a repeated sound restarts
    /// instead of stacking and a newer sound on the source keeps playing.
    /// </summary>
    public void StopClip(AudioKey key)
    {
        var manager = Singleton<AudioManager>.Instance;
        if (manager == null || _castleSource == null)
        {
            return;
        }

        var clip = manager._sfxAudioClips.FirstOrDefault(x => x.Key == key);
        if (clip != null && _castleSource.clip == clip)
        {
            manager.Stop(_castleSource);
        }
    }
}
