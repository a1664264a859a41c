namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// What a booth shows when the player enters it: the media grid, the sub-topic cards, or its
    /// cover kept as it is; serialised on BoothController.
    /// </summary>
    public enum GalleryNavigationMode
    {
        DirectToMedia = 0,
        SubTopicSelection = 1,
        KeepBoothThumbnail = 2
    }
}
