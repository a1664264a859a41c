namespace ELSALIA.Platform
{
    /// <summary>
    /// The platform the game runs on; PlatformManager picks the rig and input provider by it.
    /// </summary>
    public enum PlatformType
    {
        VR,
        Windows
    }
}
