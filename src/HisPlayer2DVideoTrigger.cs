/*
 * Raises the global 2D video play and stop events from public methods; the ScriptableObject's URL
 * takes precedence over the typed URL, the ScriptableObject (possibly null) travels with the
 * event, and a blank URL only logs a warning.
 */
using UnityEngine;
using ELSALIA.GallerySystem;

public class HisPlayer2DVideoTrigger : MonoBehaviour
{
    [Tooltip("YouTubeVideoSO to play. Takes priority over manual URL.")]
    [SerializeField]
    private YouTubeVideoSO videoSO;

    [SerializeField]
    [Tooltip("Manual video URL (used when videoSO is not assigned)")]
    private string videoUrl;

    public void Play()
    {
        var url = videoSO != null ? videoSO.YoutubeURL : videoUrl;
        if (string.IsNullOrWhiteSpace(url))
        {
            Debug.LogWarning($"[HisPlayer2DVideoTrigger] {name}: No video URL configured.");
            return;
        }
        GameEventManager.Invoke(GameEvent.PlayVideo2D, new GameEventData(url, videoSO));
    }

    public void Stop()
    {
        GameEventManager.Invoke(GameEvent.StopVideo2D);
    }
}
