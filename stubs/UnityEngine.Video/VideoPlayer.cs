// Stand-in for UnityEngine.Video: the VideoPlayer is a plain data holder; nothing is decoded or drawn.
namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraNearPlane
    }

    public enum VideoAspectRatio
    {
        FitInside
    }

    /// <summary>Play, Pause and Stop only set isPlaying.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public VideoRenderMode renderMode { get; set; }

        public VideoAspectRatio aspectRatio { get; set; }

        public Camera targetCamera { get; set; }

        public string url { get; set; }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
