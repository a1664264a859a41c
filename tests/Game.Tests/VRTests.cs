/*
 * Drives the VR player rig through simulated controller buttons and controller aim, then checks
 * the player state, the locks on the rig and the UI pointers. VRSceneInNormalPlay loads the VR
 * scene, picks English and taps the trigger to leave the intro, and most tests start from there.
 * The tests cover the pause menu (volume steps and language), the hold-to-reset on the right
 * secondary button, the return from a 360 video, and the pointer helper. For the helper they check
 * its counted manual control, how it hands selection back and forth with the input module, and
 * where it draws the pointer line. The last tests cover a forced camera view during divination,
 * leaving the intro early, and the head-locked pause panel.
 */
using System.Collections.Generic;
using _NORVALIA.Scripts.Utility;
using Example;
using HurricaneVR.Framework.ControllerInput;
using HurricaneVR.Framework.Core.Player;
using HurricaneVR.Framework.Core.UI;
using HurricaneVR.Framework.Shared;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class VRTests
    {
        /// <summary>
        /// Waits 2.2 seconds for the language choice to appear, clicks English, waits 1.1 seconds,
        /// then taps the trigger to leave the intro. The assert makes every caller start in
        /// NormalState.
        /// </summary>
        private static MainScene VRSceneInNormalPlay()
        {
            var scene = Play.Scene(vr: true);
            Play.Seconds(2.2f);
            Play.Click("EnglishButton");
            Play.Seconds(1.1f);
            Tap(scene.RightController, HVRButtons.Trigger);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            return scene;
        }

        /// <summary>
        /// The press and the release each get their own frame, so the code reading the button sees
        /// one down edge and one up edge, as it would for a real tap.
        /// </summary>
        private static void Tap(HVRController controller, HVRButtons button)
        {
            controller.SetButton(button, true);
            Play.Frames(1);
            controller.SetButton(button, false);
            Play.Frames(1);
        }

        /// <summary>
        /// Turns the controller toward the named object without advancing a frame. A raycast called
        /// directly afterwards therefore uses the new direction at once.
        /// </summary>
        private static void Aim(HVRController controller, string target)
        {
            Transform t = controller.transform;
            t.rotation = Quaternion.LookRotation(GameObject.Find(target).transform.position - t.position);
        }

        /// <summary>
        /// The tolerance is 1 mm, so positions must match almost exactly.
        /// </summary>
        private static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 0.001f;

        [Fact]
        public void LeftMenuButtonPausesWithTheMenuAndPointersAndResumeOrMenuAgainReturns()
        {
            var scene = VRSceneInNormalPlay();
            var rig = scene.VRRig.GetComponent<HVRPlayerController>();
            var teleporter = scene.VRRig.GetComponent<HVRTeleporter>();
            // Passing true also collects pointers on inactive objects, so pointers that are
            // switched off are checked too.
            var pointers = scene.VRRig.GetComponentsInChildren<HVRUIPointer>(true);

            Tap(scene.LeftController, HVRButtons.Menu);
            Assert.IsType<WindowPauseState>(scene.Player.CurrentState);
            Assert.True(Play.Shown("VRPauseMenu"));
            Assert.False(rig.MovementEnabled);
            // The teleporter counts as locked if it is disabled or if it cannot teleport. Either
            // one is enough.
            Assert.False(teleporter.enabled || teleporter.CanTeleport);
            Assert.All(pointers, p => Assert.True(p.enabled));

            // A second menu tap closes the menu and undoes every lock, and the UI pointers go off
            // again outside the pause.
            Tap(scene.LeftController, HVRButtons.Menu);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.False(Play.Shown("VRPauseMenu"));
            Assert.True(rig.MovementEnabled);
            Assert.True(teleporter.enabled && teleporter.CanTeleport);
            Assert.All(pointers, p => Assert.False(p.enabled));

            Tap(scene.LeftController, HVRButtons.Menu);
            Play.Click("VRPauseResumeButton");
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.False(Play.Shown("VRPauseMenu"));

            Tap(scene.LeftController, HVRButtons.Menu);
            Play.Click("VRPauseQuitButton");
            // The quit button only raises the engine's quit flag, which the test reads back.
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void VRPauseMenuSetsTheVolumeInRoundedClampedStepsAndTheLanguage()
        {
            var scene = VRSceneInNormalPlay();
            Tap(scene.LeftController, HVRButtons.Menu);
            var slider = GameObject.Find("VRPauseVolumeSlider").GetComponent<Slider>();
            Assert.Equal(1f, slider.value);

            // The volume is already at 1, so Up is clamped and the value stays at 1.
            Play.Click("VRPauseVolumeUpButton");
            Assert.Equal(1f, GameManager.Instance.MasterVolume);
            Play.Click("VRPauseVolumeDownButton");
            Assert.Equal(0.9f, GameManager.Instance.MasterVolume, 3);
            // Setting the slider directly writes its exact value, 0.47, to the master volume with
            // no rounding.
            slider.value = 0.47f;
            Assert.Equal(0.47f, GameManager.Instance.MasterVolume, 3);
            // Up from 0.47 gives 0.6 on the 0.1 grid rather than 0.57. The same value also reaches
            // AudioListener.volume.
            Play.Click("VRPauseVolumeUpButton");
            Assert.Equal(0.6f, GameManager.Instance.MasterVolume, 3);
            Assert.Equal(0.6f, AudioListener.volume, 3);

            Play.Click("VRPauseChineseButton");
            Assert.Equal("Chinese", LocalizationManager.CurrentLanguage);
            Assert.Equal("暫停", Play.TextOf("VRPauseTitle"));
        }

        [Fact]
        public void WithNoRootTheVRPauseMenuCanvasHidesItselfAndShowsAgain()
        {
            var scene = VRSceneInNormalPlay();
            // Without pauseMenuRoot, the listener has to show and hide its own canvas object. The
            // first open and close leaves it hidden, and the next open shows it again.
            GameObject.Find("VRPauseMenuCanvas").GetComponent<VRPauseMenuListener>().Set("pauseMenuRoot", null);
            Tap(scene.LeftController, HVRButtons.Menu);
            Tap(scene.LeftController, HVRButtons.Menu);
            Assert.False(Play.Shown("VRPauseMenuCanvas"));
            Tap(scene.LeftController, HVRButtons.Menu);
            Assert.True(Play.Shown("VRPauseMenuCanvas"));
        }

        [Fact]
        public void HoldingRightSecondaryFadesMovesTheRigToTheTargetAndRestoresTheLocks()
        {
            var scene = VRSceneInNormalPlay();
            // Records the three reset events in the order they are raised.
            var events = new List<GameEvent>();
            foreach (GameEvent e in new[]
                     {
                         GameEvent.ResetPositionRequested, GameEvent.ResetPositionStarted, GameEvent.ResetPositionCompleted
                     })
            {
                GameEventManager.AddListener(e, _ => events.Add(e));
            }

            var fade = GameObject.Find("FadeCanvas").GetComponent<CanvasGroup>();
            var rig = scene.VRRig.GetComponent<HVRPlayerController>();
            // Rotation starts disabled, so the test can see that the reset turns it on and then
            // puts back this earlier value rather than a default.
            rig.RotationEnabled = false;
            scene.VRRig.transform.position = new Vector3(12f, 0f, 2f);

            scene.RightController.SetButton(HVRButtons.Secondary, true);
            // Nothing is raised after 0.35 seconds of holding. By 0.75 seconds, Requested and
            // Started have fired, so the hold threshold lies between the two.
            Play.Seconds(0.35f);
            Assert.Empty(events);
            Play.Seconds(0.4f);
            Assert.Equal(new[] { GameEvent.ResetPositionRequested, GameEvent.ResetPositionStarted }, events);
            // At this point the screen is fully faded and the rig has been moved to (12, 0, -3).
            Assert.Equal(1f, fade.alpha, 3);
            Assert.True(Near(new Vector3(12f, 0f, -3f), scene.VRRig.transform.position));
            Assert.True(rig.RotationEnabled);

            scene.RightController.SetButton(HVRButtons.Secondary, false);
            // About 0.8 seconds after release, Completed is the last event and the fade has
            // cleared. Rotation is back off, as before, and movement is enabled.
            Play.Seconds(0.8f);
            Assert.Equal(GameEvent.ResetPositionCompleted, events[^1]);
            Assert.Equal(0f, fade.alpha, 3);
            Assert.False(rig.RotationEnabled);
            Assert.True(rig.MovementEnabled);
        }

        [Fact]
        public void ResetNeedsAFullHoldInNormalStateOnVR()
        {
            var scene = VRSceneInNormalPlay();
            int requests = 0;
            GameEventManager.AddListener(GameEvent.ResetPositionRequested, _ => requests++);
            // Two holds of 0.3 seconds each must not add up to one full hold. Releasing the button
            // resets the timer.
            for (int i = 0; i < 2; i++)
            {
                scene.RightController.SetButton(HVRButtons.Secondary, true);
                Play.Seconds(0.3f);
                scene.RightController.SetButton(HVRButtons.Secondary, false);
                Play.Frames(1);
            }

            // Holding the button while the pause menu is open must not count either.
            Tap(scene.LeftController, HVRButtons.Menu);
            scene.RightController.SetButton(HVRButtons.Secondary, true);
            Play.Seconds(1f);
            Assert.Equal(0, requests);

            // In the desktop scene the reset is VR-only, so a full second of holding raises
            // nothing. The listener is added again for the new scene.
            scene = Play.SceneInNormalPlay();
            GameEventManager.AddListener(GameEvent.ResetPositionRequested, _ => requests++);
            scene.RightController.SetButton(HVRButtons.Secondary, true);
            Play.Seconds(1f);
            Assert.Equal(0, requests);
        }

        [Fact]
        public void HisPlayer360OnVRReturnsTheVRRigToItsEntryPose()
        {
            var scene = VRSceneInNormalPlay();
            scene.SetVideoOptions(hisPlayer360: true, environmentLoop: false);
            // Records an entry pose away from the origin, which the rig must return to after the
            // video.
            scene.VRRig.transform.position = new Vector3(-2f, 0f, 1f);
            Play.Frames(1);

            Play.Click("MapBooth8DayButton");
            Play.Seconds(2f);
            Assert.IsType<HisPlayer360VideoState>(scene.Player.CurrentState);
            // The first trigger tap opens the stop dialog. The wait of 1.2 seconds gets past the
            // window in which a second press is ignored, and the next tap confirms.
            Tap(scene.RightController, HVRButtons.Trigger);
            Play.Seconds(1.2f);
            Tap(scene.RightController, HVRButtons.Trigger);
            Play.Seconds(2f);

            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.True(Near(new Vector3(-2f, 0f, 1f), scene.VRRig.transform.position));
        }

        [Fact]
        public void EnteringThePointerZoneTurnsBothPointersOnAndLeavingTurnsThemOff()
        {
            var scene = VRSceneInNormalPlay();
            var pointers = scene.VRRig.GetComponentsInChildren<HVRUIPointer>(true);
            // Outside the pointer zone every UI pointer starts disabled.
            Assert.All(pointers, p => Assert.False(p.enabled));

            scene.VRRig.transform.position = GameObject.Find("VRPointerZone").transform.position;
            Play.Frames(2);
            // Inside the zone, within two frames, each pointer and its line renderer are enabled.
            Assert.All(pointers, p => Assert.True(p.enabled && p.Pointer.enabled));

            scene.VRRig.transform.position = Vector3.zero;
            Play.Frames(2);
            Assert.All(pointers, p => Assert.False(p.enabled));
        }

        [Fact]
        public void PointerHelperHoldsManualControlAndSelectsByNameOrByRaycast()
        {
            var scene = VRSceneInNormalPlay();
            Tap(scene.LeftController, HVRButtons.Menu);
            var helper = HVRUIPointerHelper.Instance;
            var module = HVRInputModule.Instance;

            // Manual control is counted: after two enables and one disable the module is still
            // off, and only the second disable turns it back on.
            helper.EnableManualControl();
            helper.EnableManualControl();
            helper.DisableManualControl();
            Assert.False(module.enabled);
            helper.DisableManualControl();
            Assert.True(module.enabled);
            // A disable at a count of zero has no effect, so the next single enable turns the
            // module off and a single disable turns it on again.
            helper.DisableManualControl();
            helper.EnableManualControl();
            Assert.False(module.enabled);
            helper.DisableManualControl();
            Assert.True(module.enabled);

            helper.SetUIElement(HVRHandSide.Left, GameObject.Find("VRPauseQuitButton"));
            // SetUIElement stores exactly the object it is given, with no raycast.
            Assert.Equal("VRPauseQuitButton", helper.GetCurrentUIElement(HVRHandSide.Left).name);

            Aim(scene.RightController, "VRPauseResumeButton");
            // A raycast at a button hits its label child, so the element reported is the label and
            // not the button.
            Assert.True(helper.TrySetUIElementFromRaycast(HVRHandSide.Right));
            Assert.Equal("VRPauseResumeButtonLabel", helper.GetCurrentUIElement(HVRHandSide.Right).name);
            Aim(scene.RightController, "VRPauseVolumeDownButton");
            Assert.True(helper.TrySetUIElementFromRaycast(HVRHandSide.Right));
            Assert.Equal("VRPauseVolumeDownButtonLabel", helper.GetCurrentUIElement(HVRHandSide.Right).name);
            Aim(scene.RightController, "VRResetPoint");
            // A ray that misses the UI returns false and also clears the right-hand selection, so
            // no earlier hit is left behind.
            Assert.False(helper.TrySetUIElementFromRaycast(HVRHandSide.Right));
            Assert.Null(helper.GetCurrentUIElement(HVRHandSide.Right));

            helper.ClearAllPointers();
            Assert.Null(helper.GetCurrentUIElement(HVRHandSide.Left));
        }

        [Fact]
        public void ManualControlTakenBeforeTheHelperStartsTurnsTheModuleOffAndKeepsTheSelection()
        {
            // No frames run before manual control is taken. This checks that the helper's own
            // start does not turn the module back on or drop the selection.
            Play.Scene(vr: true);
            var helper = HVRUIPointerHelper.Instance;
            helper.EnableManualControl();
            helper.SetUIElement(HVRHandSide.Right, GameObject.Find("VRResetPoint"));
            Play.Frames(1);

            Assert.False(HVRInputModule.Instance.enabled);
            Assert.Equal("VRResetPoint", helper.GetCurrentUIElement(HVRHandSide.Right).name);
        }

        [Fact]
        public void AssistDrawsThePointerLineThreeMetresAheadOrToTheHitWhileNothingIsSelected()
        {
            var scene = VRSceneInNormalPlay();
            var helper = HVRUIPointerHelper.Instance;
            HVRUIPointer right = helper.GetPointer(HVRHandSide.Right);
            LineRenderer line = right.Pointer;
            // With nothing selected, the right pointer draws a line from its own position to a
            // point 3 metres along its forward direction.
            Assert.True(line.enabled);
            Assert.True(Near(right.transform.position, line.GetPosition(0)));
            Assert.True(Near(right.transform.position + right.transform.forward * 3f, line.GetPosition(1)));

            Tap(scene.LeftController, HVRButtons.Menu);
            helper.EnableManualControl();
            Aim(scene.RightController, "VRPauseResumeButton");
            // The raycast hit is stored from the pointer's event data before the frame runs. While
            // a selection exists, the line end after the next frame is not at that hit.
            helper.TrySetUIElementFromRaycast(HVRHandSide.Right);
            Vector3 hit = right.PointerEventData.pointerCurrentRaycast.worldPosition;
            Play.Frames(1);
            Assert.False(Near(hit, line.GetPosition(1)));

            // Once the selection is cleared, the line is drawn to the last raycast hit instead of
            // 3 metres ahead.
            helper.ClearAllPointers();
            Play.Frames(1);
            Assert.True(Near(hit, line.GetPosition(1)));
        }

        [Fact]
        public void InputModuleEndsTheActivePointersLineOnItsHitEachFrameAndClearsItOnAMiss()
        {
            var scene = VRSceneInNormalPlay();
            Tap(scene.LeftController, HVRButtons.Menu);
            HVRUIPointer right = HVRUIPointerHelper.Instance.GetPointer(HVRHandSide.Right);

            Aim(scene.RightController, "VRPauseVolumeDownButton");
            // With manual control off, the input module raycasts once per frame, selects the label
            // it hits, and ends the line at the hit point.
            Play.Frames(1);
            Assert.Equal("VRPauseVolumeDownButtonLabel", right.CurrentUIElement.name);
            Assert.True(Near(right.transform.position, right.Pointer.GetPosition(0)));
            Assert.True(Near(right.PointerEventData.pointerCurrentRaycast.worldPosition, right.Pointer.GetPosition(1)));

            Aim(scene.RightController, "VRResetPoint");
            // On a miss the module clears both the element and the raycast's gameObject, and the
            // line falls back to 3 metres ahead.
            Play.Frames(1);
            Assert.Null(right.CurrentUIElement);
            Assert.Null(right.PointerEventData.pointerCurrentRaycast.gameObject);
            Assert.True(Near(right.transform.position + right.transform.forward * 3f, right.Pointer.GetPosition(1)));
        }

        [Fact]
        public void ManualControlKeepsASelectionFromTheModuleUntilItsLastDisable()
        {
            var scene = VRSceneInNormalPlay();
            Tap(scene.LeftController, HVRButtons.Menu);
            var helper = HVRUIPointerHelper.Instance;
            HVRUIPointer right = helper.GetPointer(HVRHandSide.Right);
            Aim(scene.RightController, "VRPauseVolumeDownButton");
            Play.Frames(1);
            // Keeps the line end set by the module, so the test can show that manual control
            // freezes it.
            Vector3 end = right.Pointer.GetPosition(1);

            helper.EnableManualControl();
            helper.SetUIElement(HVRHandSide.Right, GameObject.Find("VRPauseQuitButton"));
            // For a whole second of frames the module leaves the manual selection and the line end
            // unchanged.
            Play.Seconds(1f);
            Assert.Equal("VRPauseQuitButton", right.CurrentUIElement.name);
            Assert.True(Near(end, right.Pointer.GetPosition(1)));

            // As soon as the last disable is made, the module's next frame replaces the manual
            // choice with whatever the ray hits.
            helper.DisableManualControl();
            Play.Frames(1);
            Assert.Equal("VRPauseVolumeDownButtonLabel", right.CurrentUIElement.name);
        }

        [Fact]
        public void ClosingTheMenuWhileAimingAtAButtonLeavesThePointerOnNothingAndTheLineThreeMetresAhead()
        {
            var scene = VRSceneInNormalPlay();
            Tap(scene.LeftController, HVRButtons.Menu);
            HVRUIPointer right = HVRUIPointerHelper.Instance.GetPointer(HVRHandSide.Right);
            Aim(scene.RightController, "VRPauseResumeButton");
            Play.Frames(1);

            // Closing the menu while the ray rests on a button must not leave that button
            // selected. The pointer line stays enabled and points 3 metres ahead.
            Play.Click("VRPauseResumeButton");
            Play.Frames(1);
            Assert.Null(right.CurrentUIElement);
            Assert.True(right.Pointer.enabled);
            Assert.True(Near(right.transform.position + right.transform.forward * 3f, right.Pointer.GetPosition(1)));
        }

        [Fact]
        public void DivinationWithAForcedViewHoldsTheCameraAtThatView()
        {
            var scene = VRSceneInNormalPlay();
            // Each Set returns the component, so the three forced-view fields can be set in one
            // chain.
            GameObject.Find("DivinationSystem").GetComponent<ELSALIA.DivinationSystem.DivinationSystem>()
                .Set("useForcedCameraView", true)
                .Set("forcedCameraPosition", new Vector3(0f, 2f, 1f))
                .Set("forcedCameraRotation", new Vector3(0f, 90f, 0f));
            Transform head = scene.Platform.ActiveCamera.transform;

            Play.Click("DivinationStartButton");
            // Two frames after the start the head camera is already at (0, 2, 1) and has a yaw of
            // 90 degrees.
            Play.Frames(2);

            Assert.IsType<DivinationState>(scene.Player.CurrentState);
            Assert.True(Near(new Vector3(0f, 2f, 1f), head.position));
            Assert.Equal(90f, head.eulerAngles.y, 1);
        }

        [Fact]
        public void LeavingTheIntroBeforeItsVRTeleportLeavesThePlayerFreeToMove()
        {
            var scene = Play.Scene(vr: true);
            // Points the intro's VR spawn at the reset point, so the intro has a teleport that
            // leaving early could cut off.
            scene.Player.introState.Set("vrSpawnPoint", GameObject.Find("VRResetPoint").transform);
            var rig = scene.VRRig.GetComponent<HVRPlayerController>();
            Play.Frames(1);
            // The two trigger taps come before the language choice appears and make no difference
            // to the result. The tap after English and 1.05 seconds leaves the intro.
            Tap(scene.RightController, HVRButtons.Trigger);
            Tap(scene.RightController, HVRButtons.Trigger);
            Play.Click("EnglishButton");
            Play.Seconds(1.05f);
            Tap(scene.RightController, HVRButtons.Trigger);
            Assert.IsType<NormalState>(scene.Player.CurrentState);

            // One second later, movement and the teleporter must both be enabled, not left locked
            // by the teleport that never ran.
            Play.Seconds(1f);
            Assert.True(rig.MovementEnabled);
            Assert.True(scene.VRRig.GetComponent<HVRTeleporter>().enabled);
        }

        [Fact]
        public void HeadLockedPauseMenuStaysInFrontOfTheHeadsetAsTheHeadTurns()
        {
            var scene = Play.Scene(vr: true);
            Transform head = scene.Platform.ActiveCamera.transform;
            Transform panel = GameObject.Find("VRPauseMenuCanvas").transform;

            // A yaw of 90 degrees points the head along +x.
            head.localRotation = Quaternion.Euler(0f, 90f, 0f);
            Play.Frames(1);

            // The panel sits 1.4 metres along the head's new forward direction and 0.12 metres
            // below it, and it faces directly away from the head.
            Assert.True(Near(head.position + new Vector3(1.4f, -0.12f, 0f), panel.position));
            Assert.True(Near((panel.position - head.position).normalized, panel.forward));
        }
    }
}
