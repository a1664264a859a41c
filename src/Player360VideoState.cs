/*
 * Shows a 360-degree YouTube video while movement is locked and looking around stays possible.
 * Enter records the look direction, activates the player and its canvas on the 360 layer and stops
 * environment audio. PlayVideo starts playback, and a button press in UpdateState returns to the
 * normal state. Exit pauses and hides the player, restores the layer and look direction, frees
 * movement and resumes audio.
 */
using UnityEngine;
using LightShaft.Scripts.YoutubeSimplifiedRequest;

public class Player360VideoState : IPlayerState
{
    private string videoUrl;

    public override void Enter(PlayerController player)
    {
        base.Enter(player);

        GameEventManager.Invoke(GameEvent.PlayerStateChangeToPlayer360Video);
        player.CaptureWindowsLookBefore360();
        player.youtubePlayer.gameObject.SetActive(true);
        player.youtubePlayerCanvas.SetActive(true);
        player.ChangeCameraLayer(player.watch360Layer);
        player.youtubePlayer.is360 = true;   // 讓 YoutubePlayer 渲染 360 立方體貼圖
        player.isPlaying360Video = true;

        // Keep player rotation input available while locking movement.
        DisablePlayerMovementKeepRotation();
        player.StopEnvironmentAudio();
        Debug.Log($"[PlayerState] Entered Player360Video state");
    }

    /// <summary>
    /// 播放 360° 影片。
    /// 若已預載直接流 URL 且品質未改變，直接播放；否則回退到 Play(url) 重新提取。
    /// </summary>
    public void PlayVideo(string url)
    {
        videoUrl = url;
        // Called before Enter, there is no controller yet, so only the URL is recorded and nothing
        // plays.
        if (player == null)
        {
            return;
        }

        player.youtubePlayer.is360 = true;

        // 設定目標視頻格式與品質
        VideoFormatType targetFormat = VideoFormatType.Mp4;
        YoutubeVideoQuality targetQuality = YoutubeVideoQuality.Uhd2160;

        // Read before the assignment below. It is true whenever the player was last set to any
        // quality other than 2160p, and that forces a fresh extraction.
        bool qualityChanged = (player.youtubePlayer.videoQuality != targetQuality);
        player.youtubePlayer.videoFormat = targetFormat;
        player.youtubePlayer.videoQuality = targetQuality;

        // 如果已預載直接流 URL 且品質未改變，優先使用
        if (!qualityChanged
            && !string.IsNullOrEmpty(player.youtubePlayer.videoUrl)
            && player.youtubePlayer.videoUrl.Contains("googlevideo.com")
            && !player.youtubePlayer.videoUrl.Contains("youtube.com/watch")
            && !player.youtubePlayer.videoUrl.Contains("youtu.be/")
            && player.youtubePlayer.youtubeUrl == url)
        {
            // Reached only when the stored URL is a googlevideo.com direct stream, not a watch or
            // short link, and was resolved for this same requested address.
            Debug.Log($"{Time.frameCount} [Player360VideoState] Using preloaded direct stream URL");
            player.youtubePlayer.Play();
            return;
        }

        // 預載不可用或品質改變：回退到 Play(url) 提取
        if (qualityChanged)
        {
            Debug.Log($"{Time.frameCount} [Player360VideoState] Re-extracting URL due to quality change");
        }
        else
        {
            Debug.Log($"{Time.frameCount} [Player360VideoState] Extracting direct stream URL...");
        }

        // Passing the address makes the player resolve the stream itself.
        player.youtubePlayer.Play(url);
    }

    public override void UpdateState()
    {
        // When no normal state is assigned, presses are ignored and the video keeps playing.
        if (player.isPlaying360Video && player.CheckButtonPressed())
        {
            if (player.normalState != null)
            {
                player.ChangeState(player.normalState);
            }
        }
    }

    public override void Exit(PlayerController player)
    {
        // Pauses before the object is deactivated. RestoreWindowsLookAfter360 pairs with the
        // capture made in Enter.
        player.youtubePlayer.Pause();
        player.youtubePlayer.gameObject.SetActive(false);
        player.youtubePlayerCanvas.SetActive(false);
        player.ChangeCameraLayer(player.normalLayer);
        player.RestoreWindowsLookAfter360();
        player.isPlaying360Video = false;
        EnablePlayerMovement();
        player.PlayEnvironmentAudio();
        Debug.Log($"[PlayerState] Exited Player360Video state");
    }
}
