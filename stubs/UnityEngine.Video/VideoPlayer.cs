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

    public sealed class VideoPlayer : Behaviour
    {
        public VideoRenderMode renderMode { get; set; }

        public VideoAspectRatio aspectRatio { get; set; }

        public Camera targetCamera { get; set; }
    }
}
