/*
 * Boot tests check what the scene picks on its first frame: the platform type, which rig is
 * active, the input provider, the active camera, cursor lock, frame rate and the player's first
 * state. The Windows case also pins the cursor to locked and the frame rate to 45, while the VR
 * case asserts only the rig, provider, camera and state. The last test toggles the platform at run
 * time and checks that each platform's own object list follows it.
 */
using System.Collections.Generic;
using ELSALIA.Platform;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootPicksWindowsRigInputCameraAndEntersIntro()
        {
            var scene = Play.Scene();
            Play.Frames(1);

            Assert.Equal(PlatformType.Windows, scene.Platform.CurrentPlatform);
            Assert.True(scene.WindowsRig.activeSelf);
            Assert.False(scene.VRRig.activeSelf);
            Assert.IsType<WindowsInputProvider>(scene.Platform.InputProvider);
            // The active camera must be the exact camera object under the active rig, not merely
            // some camera.
            Assert.Same(scene.WindowsRig.GetComponentInChildren<Camera>(), scene.Platform.ActiveCamera);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.Equal(45, Application.targetFrameRate);
            Assert.IsType<IntroState>(scene.Player.CurrentState);
        }

        [Fact]
        public void BootWithAutoDetectOffChoosesVRRigAndProvider()
        {
            // The vr flag yields the VR platform without any detection, so the test can assert the
            // VR rig and provider deterministically.
            var scene = Play.Scene(vr: true);
            Play.Frames(1);

            Assert.Equal(PlatformType.VR, scene.Platform.CurrentPlatform);
            Assert.True(scene.VRRig.activeSelf);
            Assert.False(scene.WindowsRig.activeSelf);
            Assert.IsType<VRInputProvider>(scene.Platform.InputProvider);
            Assert.Same(scene.VRRig.GetComponentInChildren<Camera>(), scene.Platform.ActiveCamera);
            Assert.IsType<IntroState>(scene.Player.CurrentState);
        }

        [Fact]
        public void EachPlatformTurnsItsOwnObjectsOnAndTheOtherPlatformsOff()
        {
            var scene = Play.Scene();
            var vrOnly = new GameObject("VROnly");
            var windowsOnly = new GameObject("WindowsOnly");
            // The two lists are injected through Set into fields named vrOtherGameObjects and
            // windowsOtherGameObjects, so the test needs no extra scene setup.
            scene.Platform.Set("vrOtherGameObjects", new List<GameObject> { vrOnly })
                .Set("windowsOtherGameObjects", new List<GameObject> { windowsOnly });

            scene.Platform.SetPlatformType(PlatformType.VR);
            Assert.True(vrOnly.activeSelf);
            Assert.False(windowsOnly.activeSelf);

            // Switching back must also turn the VR list off again, so the toggle is checked in
            // both directions.
            scene.Platform.SetPlatformType(PlatformType.Windows);
            Assert.False(vrOnly.activeSelf);
            Assert.True(windowsOnly.activeSelf);
        }
    }
}
