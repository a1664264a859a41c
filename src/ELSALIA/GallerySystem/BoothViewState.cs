namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// The view a booth shows, from the top level down: the booth cover, the sub-topic cards, a
    /// sub-topic's media grid, one media item.
    /// </summary>
    public enum BoothViewState
    {
        BoothThumbnail = 0,
        SubTopicSelection = 1,
        MediaGrid = 2,
        SingleMedia = 3
    }
}
