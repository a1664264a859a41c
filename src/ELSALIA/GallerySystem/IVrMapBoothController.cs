namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// A VR-map booth that VrMap_BoothCoordinator can collapse when another booth is used.
    /// </summary>
    public interface IVrMapBoothController
    {
        /// <summary>
        /// Puts the booth back at its top level (page 1, previews and pop-ups hidden) without
        /// reporting activity.
        /// </summary>
        void ResetToTopLevel();
    }
}
