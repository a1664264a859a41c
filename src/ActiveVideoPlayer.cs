/// <summary>
/// Which user video holds HisPlayerCentralManager's shared stream.
/// </summary>
public enum ActiveVideoPlayer
{
    None,
    VR360,
    Flat2D
}
