// Stand-in for HurricaneVR's shared types (HurricaneVR.Framework.Shared): hand sides and per-frame button states.
namespace HurricaneVR.Framework.Shared
{
    public enum HVRHandSide
    {
        Left,
        Right
    }

    /// <summary>One button's state for the current frame, as the controller computed it in the input phase.</summary>
    public struct HVRButtonState
    {
        public bool Active;
        public bool JustActivated;
        public bool JustDeactivated;
    }
}
