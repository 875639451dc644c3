using UnityEngine;

/// <summary>
/// Marks the video page of the settings (the quality toggles, fullscreen toggle and resolution
/// dropdown live under it); pad navigation checks whether this page is open.
/// </summary>
public class VideoSettings : MonoBehaviour
{
}
