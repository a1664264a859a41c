using HurricaneVR.Framework.Shared;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// Turns hand UI pointers on and off by code, e.g. while the intro, the VR pause menu or the
    /// divination result screen is shown.
    /// </summary>
    public class UIPointerDirectActivator : UIPointerControllerBase
    {
        public void Activate(HVRHandSide side)
        {
            ActivateHand(side);
        }

        public void Deactivate(HVRHandSide side)
        {
            DeactivateHand(side);
        }
    }
}
