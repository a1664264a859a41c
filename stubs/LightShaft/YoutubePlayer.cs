// Stand-in for the LightShaft YouTube player (LightShaft.Scripts): YoutubePlayer resolves a YouTube URL and plays
// it in game time, invoking its events; the quality and format enums live in LightShaft.Scripts.YoutubeSimplifiedRequest.
using LightShaft.Scripts.YoutubeSimplifiedRequest;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace LightShaft.Scripts.YoutubeSimplifiedRequest
{
    public enum YoutubeVideoQuality
    {
        Hd,
        Uhd2160
    }

    public enum VideoFormatType
    {
        Mp4
    }
}

namespace LightShaft.Scripts
{
    public class YoutubeVideoEvents
    {
        public UnityEvent OnVideoStarted = new UnityEvent();
        public UnityEvent OnVideoFinished = new UnityEvent();
    }

    /// <summary>
    /// PreLoadVideo/LoadUrl resolve youtubeUrl to videoUrl; Play(url) resolves afresh and plays from the start;
    /// Play() resumes or plays the resolved videoUrl (resolving youtubeUrl first when needed). OnVideoStarted
    /// comes YoutubePlayback.StartDelaySeconds after playback starts, OnVideoFinished after ClipSeconds of play.
    /// </summary>
    public class YoutubePlayer : MonoBehaviour
    {
        /// <summary>Length of every clip, in seconds, for all LightShaft players: the stand-in has no media. Reset to 30 by Engine.Reset.</summary>
        public static float ClipSeconds = 30f;

        public string youtubeUrl;
        public string videoUrl;
        public YoutubeVideoQuality videoQuality = YoutubeVideoQuality.Hd;
        public VideoFormatType videoFormat = VideoFormatType.Mp4;
        public bool autoPlayOnStart;
        public bool is360;
        public bool showThumbnailBeforeVideoLoad;
        public Camera mainCamera;
        public VideoPlayer videoPlayer;
        public YoutubeVideoEvents events = new YoutubeVideoEvents();

        private readonly YoutubePlayback playback = new YoutubePlayback(nameof(YoutubePlayer));

        static YoutubePlayer()
        {
            Engine.Resetting += () => ClipSeconds = 30f;
        }

        public void PreLoadVideo(string url)
        {
            youtubeUrl = url;
            Resolve(false);
        }

        public void LoadUrl(string url)
        {
            youtubeUrl = url;
            Resolve(false);
        }

        public void Play(string url)
        {
            youtubeUrl = url;
            if (Resolve(true))
            {
                playback.PlayFromStart();
            }
        }

        public void Play()
        {
            if (Resolve(false))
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

        private bool Resolve(bool fresh)
        {
            bool resolved = playback.Resolve(youtubeUrl, videoQuality.ToString(), videoFormat.ToString(), fresh);
            videoUrl = playback.VideoUrl;
            return resolved;
        }
    }
}
