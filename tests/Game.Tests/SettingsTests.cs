/*
 * Checks the lobby's settings window end to end: clicks go through Pointer, and results are read
 * from labels, sliders and toggles, from PlayerPrefs, and from engine state such as the audio
 * mixer and the frame cap. To prove a choice survives, three tests call Restart, which stops the
 * current host, boots a new one on fresh ports in the same folder and returns it for the test to
 * stop in a finally block.
 */
using System.IO;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The lobby's settings window: the language, the volumes and the quality, each kept across a
    /// restart of the start.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>The start quits and starts again in the same folder (PlayerPrefs and the language cache stay).</summary>
        private static Host Restart(World world, System.Action<Backend.BackendServer> seed = null)
        {
            world.Host.Stop();
            PlayerPrefs.FilePath = PlayerPrefs.FilePath;
            var host = new Host(new Settings { BackendPort = World.FreePort(), LobbyPort = World.FreePort(), PlayedTutorial = 1 });
            // The seed runs before Boot, so backend changes are in place by the time the new start
            // first asks for them.
            seed?.Invoke(host.Backend);
            host.Boot();
            // LobbyRoomHelper.Rooms is static, so without this clear the stopped host's rooms
            // would remain.
            LobbyRoomHelper.Rooms.Clear();
            // Ready once the player's lobby object exists, within 15 s, then 0.2 s more of frames
            // before the test reads the UI.
            Assert.True(host.WaitFor(() => CPlayerHelper.Instance.Player.PlayerLobbyObject != null, 15f));
            host.Wait(0.2f);
            return host;
        }

        private static string Text(string name)
        {
            return GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;
        }

        [Fact]
        public void ChosenLanguageIsLoadedShownAndServedFromTheCacheAfterARestart()
        {
            using var world = LobbyTests.SignIntoLobby();
            Assert.Equal("Play", Text("PlayLabel"));

            world.Host.Click("Pointer.Click", "SettingsButton");
            // Entry 0 of the dropdown is Turkish here, as the saved "turkish" and the new labels
            // show.
            world.Host.Click("Pointer.Set", "LanguageDropdown 0");
            world.Host.Wait(0.5f);

            Assert.Equal("Oyna", Text("PlayLabel"));
            Assert.Equal("Ayarlar", Text("SettingsHeader"));
            Assert.Equal("turkish", PlayerPrefs.GetString("language"));
            // The rows are also written to lang_data.json, the cache the restart reads.
            Assert.Contains("Oyna", File.ReadAllText("lang_data.json"));

            // Not forced and no newer version: the cached rows are shown, not the backend's.
            var host = Restart(world, backend => backend.Languages["turkish"]["PLAY"] = "Oyna!");
            try
            {
                Assert.Equal("turkish", LocalizationHelper.Instance.CurrentLanguage);
                Assert.Equal("Oyna", Text("PlayLabel"));
            }
            finally
            {
                // The restarted host is held only in this local, so it is stopped here and not
                // through the world's using.
                host.Stop();
            }
        }

        [Fact]
        public void UnknownSavedLanguageFallsBackToEnglish()
        {
            using var world = LobbyTests.SignIntoLobby(_ => PlayerPrefs.SetString("language", "klingon"));

            Assert.Equal("english", LocalizationHelper.Instance.CurrentLanguage);
            Assert.Equal("Play", Text("PlayLabel"));
        }

        [Fact]
        public void VolumesAreSavedAndReadBackAfterARestart()
        {
            using var world = LobbyTests.SignIntoLobby();
            world.Host.Click("Pointer.Click", "SettingsButton");
            world.Host.Click("Pointer.Click", "Audio");
            // Opening Audio hides the general page.
            Assert.False(LobbyUIManager.Instance._settingsWindow.GeneralSettings.gameObject.activeSelf);
            world.Host.Click("Pointer.Set", "MusicSlider 0.25");
            world.Host.Click("Pointer.Set", "SfxSlider 0.5");
            world.Host.Click("Pointer.Set", "UiSlider 0.75");

            Assert.Equal(0.25f, PlayerPrefs.GetFloat("MusicMixerKey"));
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("WarSceneSFXMixerKey"));
            Assert.Equal(0.75f, PlayerPrefs.GetFloat("UIMixerKey"));
            // The scene's mixer takes the slider's value in decibels.
            var mixer = (UnityEngine.Audio.AudioMixer)typeof(AudioManager).GetField("_mixer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(AudioManager.Instance);
            Assert.True(mixer.GetFloat("MusicMixerKey", out var music));
            // 20·log10(0.25) ≈ −12.04 dB, compared to two decimals.
            Assert.Equal(-12.04f, music, 2);

            var host = Restart(world);
            try
            {
                host.Click("Pointer.Click", "SettingsButton");
                host.Click("Pointer.Click", "Audio");
                // The sliders come back at the saved values after the restart.
                Assert.Equal(0.25f, GameObject.Find("MusicSlider").GetComponent<Slider>().value);
                Assert.Equal(0.5f, GameObject.Find("SfxSlider").GetComponent<Slider>().value);
                Assert.Equal(0.75f, GameObject.Find("UiSlider").GetComponent<Slider>().value);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void ControlsPageListsEachKeyOnce()
        {
            using var world = LobbyTests.SignIntoLobby();
            world.Host.Click("Pointer.Click", "SettingsButton");
            world.Host.Click("Pointer.Click", "Controls");
            // Controls is visited twice; 18 rows afterwards shows the second visit adds no
            // duplicates.
            world.Host.Click("Pointer.Click", "Audio");
            world.Host.Click("Pointer.Click", "Controls");

            var rows = GameObject.Find("ControlsPanel").GetComponentsInChildren<UIItem>();
            Assert.Equal(18, rows.Length);
            // Row 1 pairs the readable name with its input name.
            Assert.Equal("Pick up", rows[1].transform.Find("ControlName").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("PickUp", rows[1].transform.Find("ControlKey").GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void QualitySetsTheFrameCapAtTheNextStart()
        {
            using var world = LobbyTests.SignIntoLobby();
            // 144 is the cap before any quality is saved; LowQ (Quality 0) changes it to 60 only
            // after the restart.
            Assert.Equal(144, Application.targetFrameRate);
            world.Host.Click("Pointer.Click", "SettingsButton");
            world.Host.Click("Pointer.Click", "Video");
            world.Host.Click("Pointer.Click", "LowQ");
            Assert.Equal(0, PlayerPrefs.GetInt("Quality"));
            // The quality toggles are exclusive, so choosing LowQ leaves MedQ off.
            Assert.False(GameObject.Find("MedQ").GetComponent<Toggle>().isOn); // one choice

            var host = Restart(world);
            try
            {
                Assert.Equal(60, Application.targetFrameRate);
                host.Click("Pointer.Click", "SettingsButton");
                host.Click("Pointer.Click", "Video");
                Assert.True(GameObject.Find("LowQ").GetComponent<Toggle>().isOn);
                Assert.False(GameObject.Find("MedQ").GetComponent<Toggle>().isOn);
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
