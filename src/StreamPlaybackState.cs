/// <summary>
/// Playback state of one HISPlayer stream, as HISPlayerMultiStreamController tracks it.
/// </summary>
public enum StreamPlaybackState
{
    Idle = 0,
    Loading,
    Playing,
    Buffering,
    Paused,
    Stopped,
    Error
}
