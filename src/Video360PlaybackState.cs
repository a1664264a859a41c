/// <summary>
/// Playback state of HisPlayer360VideoState's state machine; Idle is the initial value.
/// </summary>
public enum Video360PlaybackState
{
    Idle = 0,
    Loading,
    Playing,
    Ended,
    Failed,
    Stopped
}
