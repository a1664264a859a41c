namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// How a video card plays its item: inline on its 2D screen, or as a 360 video; serialised in
    /// the card.
    /// </summary>
    public enum CommonVideoMediaType
    {
        Video2D = 0,
        Video360 = 1
    }
}
