using System;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// How a looping user video recovers when it reaches its end: restart the URL, seek back to the
    /// start, or seek and fall back to a restart when playback is not healthy afterwards.
    /// </summary>
    public enum PlaybackLoopRecoveryMode
    {
        RestartUrl,
        SeekToZero,
        SeekThenRestartFallback
    }

    /// <summary>
    /// Loop settings of one 2D or 360 video (see YouTubeVideoSO.LoopConfig); the default value is a
    /// disabled loop.
    /// </summary>
    [Serializable]
    public struct PlaybackLoopConfig
    {
        public bool enabled;
        public PlaybackLoopRecoveryMode mode;
        public int seekFallbackDelayMilliseconds;
        public int seekThresholdMilliseconds;
        public int recoveryCooldownMilliseconds;
    }
}
