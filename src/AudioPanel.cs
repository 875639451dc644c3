/*
 * Binds the music, SFX and UI sliders to the AudioManager singleton. On enable it copies the saved
 * volumes into the sliders, and each slider change passes the new value to the matching
 * AudioManager setter. Listeners are attached once per instance, guarded by isDataSet, so later
 * enables only resync the slider positions.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class AudioPanel : UIWindow
{
    [SerializeField] private Slider _musicSlider;
    [SerializeField] private Slider _sfxSlider;
    [SerializeField] private Slider _uiSlider;

    private bool _isClicked;
    /// <summary>
    /// Set after the first OnEnable so the listeners are added once; adding them on every enable
    /// would stack duplicate callbacks.
    /// </summary>
    bool isDataSet = false;

    private AudioManager _audioManager;

    public override void OnEnable()
    {
        if (!isDataSet)
        {
            _audioManager = Singleton<AudioManager>.Instance;
            UpdateSliderValues();

            _musicSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
            _sfxSlider.onValueChanged.AddListener(OnSFXVolumeChanged);
            _uiSlider.onValueChanged.AddListener(OnUIVolumeChanged);
            isDataSet = true;
        }
        else
        {
            UpdateSliderValues();
        }
    }

    public void OnSliderSelected()
    {
        OnClick();
    }

    /// <summary>
    /// Routes the value by slider identity to the same handler that slider's listener uses, then
    /// calls OnClick. On the first music change OnClick runs twice, once in the handler and once
    /// here.
    /// </summary>
    public void ChangeVolume(Slider slider, float val)
    {
        if (slider == _musicSlider)
        {
            OnMusicVolumeChanged(val);
        }
        else if (slider == _sfxSlider)
        {
            OnSFXVolumeChanged(val);
        }
        else if (slider == _uiSlider)
        {
            OnUIVolumeChanged(val);
        }
        
        OnClick();
    }

    /// <summary>
    /// SetValueWithoutNotify keeps the listeners from firing, so loading the saved values does not
    /// write them back through the setters. Returns early until OnEnable has cached the manager.
    /// </summary>
    public void UpdateSliderValues()
    {
        if (_audioManager == null)
        {
            return;
        }
        
        _musicSlider.SetValueWithoutNotify(_audioManager.GetSavedVolume(MixerKeys.MusicMixerKey));
        _sfxSlider.SetValueWithoutNotify(_audioManager.GetSavedVolume(MixerKeys.SFXMixerKey));
        _uiSlider.SetValueWithoutNotify(_audioManager.GetSavedVolume(MixerKeys.UIMixerKey));
    }

    private void OnMusicVolumeChanged(float fillVal)
    {
        _audioManager.SetMusicVolume(fillVal);
        // Nothing in this class clears _isClicked, so music changes call OnClick at most once per
        // panel instance.
        if (!_isClicked)
        {
            _isClicked = true;
            OnClick();
        }
    }
    private void OnSFXVolumeChanged(float fillVal)
    {
        _audioManager.SetSFXVolume(fillVal);
    }
    private void OnUIVolumeChanged(float fillVal)
    {
        _audioManager.SetUIVolume(fillVal);
    }
    
    public override void OnDisable()
    {
        if (Singleton<UIManager>.Instance != null)
        {
            base.OnDisable();
        }
    }

}
