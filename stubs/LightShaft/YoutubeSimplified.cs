// Stand-in for LightShaft's simplified YouTube players (global namespace): they resolve a YouTube URL and play it
// in game time like YoutubePlayer, with the same clip length (YoutubePlayer.ClipSeconds).
using LightShaft.Scripts;
using UnityEngine;

/// <summary>Play() resumes or plays youtubeUrl from the start; events as on YoutubePlayer.</summary>
public class YoutubeSimplifiedRequest : MonoBehaviour
{
    public enum YoutubeVideoQuality
    {
        Hd
    }

    public string youtubeUrl;
    public YoutubeVideoQuality videoQuality = YoutubeVideoQuality.Hd;
    public bool autoPlayOnStart;
    public bool is360;
    public YoutubeVideoEvents events = new YoutubeVideoEvents();

    private readonly YoutubePlayback playback = new YoutubePlayback(nameof(YoutubeSimplifiedRequest));

    public void Play()
    {
        if (playback.Resolve(youtubeUrl, videoQuality.ToString(), "Mp4", false))
        {
            playback.Play();
        }
    }

    public void Pause()
    {
        playback.Pause();
    }

    private void Start()
    {
        if (autoPlayOnStart && !string.IsNullOrWhiteSpace(youtubeUrl))
        {
            Play();
        }
    }

    private void Update()
    {
        playback.Tick(Time.deltaTime, events);
    }
}

/// <summary>PlayUrl resolves the URL and plays it from the start.</summary>
public class YoutubeSimplified : MonoBehaviour
{
    private readonly YoutubePlayback playback = new YoutubePlayback(nameof(YoutubeSimplified));

    public void PlayUrl(string url)
    {
        if (playback.Resolve(url, "Hd", "Mp4", true))
        {
            playback.PlayFromStart();
        }
    }

    private void Update()
    {
        playback.Tick(Time.deltaTime, null);
    }
}
