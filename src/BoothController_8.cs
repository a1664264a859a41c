/*
 * Starts a day or a night 360 video by broadcasting a PlayVideo360 event; whatever listens for
 * that event does the playing. Each button resolves its URL from the assigned YouTubeVideoSO,
 * falling back to a plain string only when no SO is set, and ResetToTopLevel broadcasts
 * StopVideo360.
 */
using ELSALIA.GallerySystem;
using UnityEngine;
using UnityEngine.UI;

public class BoothController_8 : MonoBehaviour, IVrMapBoothController
{
    [SerializeField]
    private VrMap_BoothCoordinator boothCoordinator;

    [SerializeField]
    private string boothId = "Booth_8";

    public string BoothId => boothId;

    [SerializeField]
    private Button dayButton;

    [SerializeField]
    private Button nightButton;

    [Tooltip("YouTubeVideoSO for the Day 360 video (is360Video should be true)")]
    [SerializeField]
    private YouTubeVideoSO dayVideoSO;

    [Tooltip("Fallback URL if dayVideoSO is not assigned")]
    [SerializeField]
    private string dayVideoUrl;

    [Tooltip("YouTubeVideoSO for the Night 360 video (is360Video should be true)")]
    [SerializeField]
    private YouTubeVideoSO nightVideoSO;

    [Tooltip("Fallback URL if nightVideoSO is not assigned")]
    [SerializeField]
    private string nightVideoUrl;

    [SerializeField]
    private bool debugMode = false;

    /// <summary>
    /// Both buttons are optional; the play methods are public and can also be called directly.
    /// </summary>
    private void Start()
    {
        if (dayButton != null)
        {
            dayButton.onClick.AddListener(PlayDayVideo);
        }

        if (nightButton != null)
        {
            nightButton.onClick.AddListener(PlayNightVideo);
        }
    }

    /// <summary>
    /// Play the day 360 video.
    /// </summary>
    public void PlayDayVideo()
    {
        // Notification comes before validation, so a click with no usable URL still counts as an
        // interaction.
        NotifyInteracted();
        // An assigned SO always wins: if its YoutubeURL is empty, dayVideoUrl is not consulted and
        // the method warns and returns.
        string videoUrl = dayVideoSO != null ? dayVideoSO.YoutubeURL : dayVideoUrl;

        if (string.IsNullOrWhiteSpace(videoUrl))
        {
            Debug.LogWarning("[BoothController_8] Day video URL is empty.");
            return;
        }

        if (debugMode)
        {
            Debug.Log($"[BoothController_8] Playing Day 360 video: {videoUrl}");
        }

        // The SO travels with the URL and is null when the fallback URL was used.
        GameEventManager.Invoke(GameEvent.PlayVideo360, new GameEventData(videoUrl, dayVideoSO));
    }

    /// <summary>
    /// Play the night 360 video.
    /// </summary>
    public void PlayNightVideo()
    {
        NotifyInteracted();
        string videoUrl = nightVideoSO != null ? nightVideoSO.YoutubeURL : nightVideoUrl;

        if (string.IsNullOrWhiteSpace(videoUrl))
        {
            Debug.LogWarning("[BoothController_8] Night video URL is empty.");
            return;
        }

        if (debugMode)
        {
            Debug.Log($"[BoothController_8] Playing Night 360 video: {videoUrl}");
        }

        GameEventManager.Invoke(GameEvent.PlayVideo360, new GameEventData(videoUrl, nightVideoSO));
    }

    /// <summary>
    /// Stops unconditionally and without notifying the coordinator.
    /// </summary>
    public void ResetToTopLevel()
    {
        GameEventManager.Invoke(GameEvent.StopVideo360);
    }

    private void NotifyInteracted()
    {
        boothCoordinator?.NotifyInteracted(this);
    }
}
