using UnityEngine;

namespace ELSALIA.Platform
{
    /// <summary>
    /// Platform input as the game reads it; WindowsInputProvider and VRInputProvider implement it
    /// and PlatformManager hands the active one out.
    /// </summary>
    public interface IInputProvider
    {
        /// <summary>True only in the frame the primary interact button is pressed.</summary>
        bool IsButtonPressed();

        bool IsUIClicked();

        Vector2 GetUIPointerPosition();

        Ray GetInteractionRay();

        bool IsQuitRequested();

        bool IsMenuRequested();

        bool IsResetPositionHeld();

        bool IsResetPositionReleased();

        bool IsReloadSceneHeld();

        bool IsReloadSceneReleased();

        PlatformType GetPlatformType();
    }
}
