namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// A VR-room booth that VrRoom_BoothCoordinator can send back to its top level when another
    /// booth in the room is used.
    /// </summary>
    public interface IVrRoomBoothController
    {
        /// <summary>
        /// Stops this booth's own video, clears its selection and returns to its top state; it
        /// does not report an interaction back to the coordinator.
        /// </summary>
        void ResetToTopLevel();
    }
}
