namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// Kind of a gallery media item (Photo / 2D Video / 360 Video); serialised in media assets.
    /// </summary>
    public enum MediaType
    {
        Photo = 0,
        Video2D = 1,
        Video360 = 2
    }
}
