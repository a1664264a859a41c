namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// What a media display shows: nothing, the grid, or one media item; serialised on GalleryManager.
    /// </summary>
    public enum DisplayMode
    {
        None = 0,
        Grid = 1,
        SingleMedia = 2
    }
}
