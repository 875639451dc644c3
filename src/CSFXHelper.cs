/// <summary>
/// Singleton exposing Play, which takes a sound key and does nothing.
/// </summary>
public class CSFXHelper : Singleton<CSFXHelper> {
    public void Play(string key) {
    }
}
