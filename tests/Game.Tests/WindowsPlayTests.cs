/*
 * Checks the desktop rig in the main scene: movement, gravity, look, cursor release, the Esc pause
 * menu, settings requests, the frame-rate toggle, the network warning, the language zone and
 * ambient audio. Input goes in through scene.WindowsInput, either as held values that stay set
 * until reset or as queued button presses. Time is then advanced with Play.Frames or Play.Seconds
 * before the rig's transform, the player state, Cursor or GameEventManager answers are read. The
 * Look helper feeds a look value for exactly one frame, so each call applies one turn that the yaw
 * checks can measure.
 */
using System.Collections.Generic;
using ELSALIA.Platform;
using Example;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class WindowsPlayTests
    {
        private static Vector3 RigPosition(Example.MainScene scene) => scene.WindowsRig.transform.position;

        /// <summary>
        /// Unity reports Euler angles in 0 to 360, so a small right turn reads as a small positive
        /// yaw.
        /// </summary>
        private static float Yaw(Example.MainScene scene) => scene.WindowsRig.transform.eulerAngles.y;

        private static void Look(Example.MainScene scene, float x, float y = 0f)
        {
            // Setting the look value for one frame and clearing it for the next applies the
            // rotation once; with default sensitivity Look(scene, 10) adds 10 degrees of yaw.
            scene.WindowsInput.SetValue("Look", new Vector2(x, y));
            Play.Frames(1);
            scene.WindowsInput.SetValue("Look", Vector2.zero);
            Play.Frames(1);
        }

        [Fact]
        public void MoveWalksSprintRunsAndLookTurnsBodyAndCamera()
        {
            var scene = Play.SceneInNormalPlay();
            // Walking backwards keeps the rig away from the language zone ahead of it.
            float start = RigPosition(scene).z;
            scene.WindowsInput.SetValue("Move", new Vector2(0f, -1f));
            Play.Seconds(1f);
            float walked = start - RigPosition(scene).z;

            scene.WindowsInput.SetButton("Sprint", true);
            Play.Seconds(1f);
            // ran is the second second's distance alone: the total since start minus the walked
            // part.
            float ran = start - RigPosition(scene).z - walked;
            scene.WindowsInput.SetValue("Move", Vector2.zero);

            // Walking covers 2 to 3.1 units in one second and sprinting 4.5 to 6.1 more in the
            // next, while the rig stays on the floor at y 0.
            Assert.InRange(walked, 2f, 3.1f);
            Assert.InRange(ran, 4.5f, 6.1f);
            Assert.InRange(RigPosition(scene).y, -0.05f, 0.05f);

            // The -5 on y raises the camera root's pitch to +5 degrees, while the 10 on x turns
            // the whole rig 10 degrees of yaw.
            Look(scene, 10f, -5f);
            Assert.Equal(10f, Yaw(scene), 2);
            Assert.Equal(5f, scene.WindowsRig.transform.Find("PlayerCameraRoot").localEulerAngles.x, 2);
        }

        [Fact]
        public void ThePlayerInTheAirFallsUnderGravityAndLandsOnTheFloor()
        {
            var scene = Play.SceneInNormalPlay();
            // Placed 4 units up, the rig is between 1 and 2 after half a second and back on the
            // floor within 0.05 after another second.
            scene.WindowsRig.transform.position = new Vector3(0f, 4f, 0f);
            Play.Seconds(0.5f);
            Assert.InRange(RigPosition(scene).y, 1f, 2f);

            Play.Seconds(1f);
            Assert.InRange(RigPosition(scene).y, -0.05f, 0.05f);
        }

        [Fact]
        public void CursorFreeModeFreesCursorAndFreezesLookOnlyInNormalState()
        {
            var scene = Play.Scene();
            Play.Seconds(0.5f);
            // Before normal play starts the toggle is ignored.
            scene.WindowsInput.QueueButton("CursorFreeToggle");
            Play.Frames(2);
            Assert.False(scene.Player.IsCursorFreeMode);

            scene = Play.SceneInNormalPlay();
            // In normal play the toggle unlocks and shows the cursor, and a look input then leaves
            // yaw at 0.
            scene.WindowsInput.QueueButton("CursorFreeToggle");
            Play.Frames(2);
            Assert.True(scene.Player.IsCursorFreeMode);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            Look(scene, 10f);
            Assert.Equal(0f, Yaw(scene), 2);

            // Toggling again locks the cursor, and the same look turns 10 degrees.
            scene.WindowsInput.QueueButton("CursorFreeToggle");
            Play.Frames(2);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Look(scene, 10f);
            Assert.Equal(10f, Yaw(scene), 2);
        }

        [Fact]
        public void EscPausesWithTheMenuAndEscOrResumeReturnsToNormal()
        {
            var scene = Play.SceneInNormalPlay();
            var controller = scene.WindowsRig.GetComponent<WindowsPlayerController>();

            // One Esc frame enters the window pause state, shows the menu, disables movement and
            // unlocks the cursor.
            scene.WindowsInput.QueueButton("Esc");
            Play.Frames(1);
            Assert.IsType<WindowPauseState>(scene.Player.CurrentState);
            Assert.True(Play.Shown("PauseMenu"));
            Assert.False(controller.movementEnabled);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            // The second Esc is given three frames before all four are checked back: normal state,
            // hidden menu, movement on, cursor locked.
            scene.WindowsInput.QueueButton("Esc");
            Play.Frames(3);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.False(Play.Shown("PauseMenu"));
            Assert.True(controller.movementEnabled);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            scene.WindowsInput.QueueButton("Esc");
            Play.Frames(1);
            // Resume is the second way out of the pause menu.
            Play.Click("ResumeButton");
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.False(Play.Shown("PauseMenu"));
        }

        [Fact]
        public void PauseMenuSetsVolumeSensitivityAndLanguage()
        {
            var scene = Play.SceneInNormalPlay();
            var volumes = new List<float>();
            GameEventManager.AddListener(GameEvent.MasterVolumeChanged, d => volumes.Add(d.Get<float>(0)));
            scene.WindowsInput.QueueButton("Esc");
            Play.Frames(1);

            // Setting the slider raises MasterVolumeChanged exactly once with the new value, and
            // GameManager holds it.
            GameObject.Find("VolumeSlider").GetComponent<Slider>().value = 0.3f;
            Assert.Equal(0.3f, GameManager.Instance.MasterVolume, 3);
            Assert.Equal(new[] { 0.3f }, volumes);

            // The sensitivity slider at 1 is checked after resuming: Look(scene, 1) then turns 6
            // degrees rather than 1.
            GameObject.Find("SensitivitySlider").GetComponent<Slider>().value = 1f;
            // The pause menu's Chinese button sets the language and re-titles the menu.
            Play.Click("PauseChineseButton");
            Assert.Equal("Chinese", LocalizationManager.CurrentLanguage);
            Assert.Equal("暫停", Play.TextOf("PauseTitle"));

            Play.Click("ResumeButton");
            Look(scene, 1f);
            Assert.Equal(6f, Yaw(scene), 2);
        }

        [Fact]
        public void QuitButtonEndsTheProgram()
        {
            var scene = Play.SceneInNormalPlay();
            scene.WindowsInput.QueueButton("Esc");
            Play.Frames(1);
            // The quit button is checked only through Engine.QuitRequested.
            Play.Click("QuitButton");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void SettingRequestsAreClampedAndSyncAnswersTheCurrentValue()
        {
            Play.Scene();
            Play.Frames(1);
            var answers = new List<float>();
            GameEventManager.AddListener(GameEvent.MouseSensitivityChanged, d => answers.Add(d.Get<float>(0)));
            GameEventManager.AddListener(GameEvent.MasterVolumeChanged, d => answers.Add(d.Get<float>(0)));

            // Trace: sensitivity 10 is clamped to 6 and 0 to 0.2, the sync request repeats the
            // current 0.2, volume 1.5 is clamped to 1, and the string "loud" adds no answer,
            // giving four entries in that order.
            GameEventManager.Invoke(GameEvent.MouseSensitivitySetRequested, new GameEventData(10f));
            GameEventManager.Invoke(GameEvent.MouseSensitivitySetRequested, new GameEventData(0f));
            GameEventManager.Invoke(GameEvent.MouseSensitivitySyncRequested);
            GameEventManager.Invoke(GameEvent.MasterVolumeSetRequested, new GameEventData(1.5f));
            GameEventManager.Invoke(GameEvent.MasterVolumeSetRequested, new GameEventData("loud"));

            Assert.Equal(new[] { 6f, 0.2f, 0.2f, 1f }, answers);
        }

        [Fact]
        public void FpsToggleCyclesTheCapAndShowsItForThreeSeconds()
        {
            var scene = Play.Scene();
            Play.Frames(1);
            var caps = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                scene.WindowsInput.QueueButton("FPSToggle");
                Play.Frames(2);
                caps.Add(Application.targetFrameRate);
            }

            // Four presses give 60, 30, 45, 60: the cap cycles through three values and is back at
            // 60 after three presses.
            Assert.Equal(new[] { 60, 30, 45, 60 }, caps);
            Assert.StartsWith("FPS Cap 60 | FPS ", GameObject.Find("FpsText").GetComponent<TMPro.TMP_Text>().text);
            // The text starts with the current cap and is hidden once 3.1 seconds have passed.
            Play.Seconds(3.1f);
            Assert.False(Play.Shown("FpsText"));
        }

        [Fact]
        public void NetworkWarningShowsWhileDownAndResyncsWhenReenabled()
        {
            Play.Scene();
            Play.Frames(1);
            Assert.False(Play.Shown("NetworkWarning"));
            // Losing reachability shows the warning on the next frame.
            Engine.InternetReachable = false;
            Play.Frames(1);
            Assert.True(Play.Shown("NetworkWarning"));

            // The change happens while the canvas is off; the listener still hears it, so the
            // warning is right when the canvas is enabled again.
            GameObject canvas = GameObject.Find("NetworkWarningCanvas");
            canvas.SetActive(false);
            Engine.InternetReachable = true;
            Play.Frames(1);
            canvas.SetActive(true);
            Assert.False(Play.Shown("NetworkWarning"));
        }

        [Fact]
        public void WithNoRootThePauseMenuAndNetworkWarningCanvasesHideThemselvesAndShowAgain()
        {
            var scene = Play.SceneInNormalPlay();
            // Set clears each root field by name, so the listeners must act on their own canvas:
            // the pause canvas hides when play resumes and shows on the next pause.
            GameObject.Find("PauseMenuCanvas").GetComponent<WindowPauseMenuListener>().Set("pauseMenuRoot", null);
            GameObject.Find("NetworkWarningCanvas").GetComponent<NetworkWarningCanvasListener>().Set("warningRoot", null);
            scene.WindowsInput.QueueButton("Esc");
            Play.Frames(1);
            scene.WindowsInput.QueueButton("Esc");
            Play.Frames(3);
            Assert.False(Play.Shown("PauseMenuCanvas"));
            scene.WindowsInput.QueueButton("Esc");
            Play.Frames(1);
            Assert.True(Play.Shown("PauseMenuCanvas"));

            // The network canvas behaves the same: going down and back up hides it, going down
            // again shows it.
            Engine.InternetReachable = false;
            Play.Frames(1);
            Engine.InternetReachable = true;
            Play.Frames(1);
            Assert.False(Play.Shown("NetworkWarningCanvas"));
            Engine.InternetReachable = false;
            Play.Frames(1);
            Assert.True(Play.Shown("NetworkWarningCanvas"));
        }

        [Fact]
        public void LanguageZoneLocksMovementKeepsLookAndALanguageChoiceFreesIt()
        {
            var scene = Play.SceneInNormalPlay();
            // Moving the rig onto the zone switches to the language wait state on the next frame.
            scene.WindowsRig.transform.position = GameObject.Find("LanguageZone").transform.position;
            Play.Frames(1);
            Assert.IsType<WaitForSelectLanguageState>(scene.Player.CurrentState);

            Vector3 at = RigPosition(scene);
            // Forward movement leaves z unchanged to two decimals for half a second, while look
            // still turns 10 degrees.
            scene.WindowsInput.SetValue("Move", new Vector2(0f, 1f));
            Play.Seconds(0.5f);
            Assert.Equal(at.z, RigPosition(scene).z, 2);
            Look(scene, 10f);
            Assert.Equal(10f, Yaw(scene), 2);

            // Choosing Chinese at the kiosk returns to normal state, and forward movement then
            // moves the rig more than 0.5 units in half a second.
            Play.Click("KioskChineseButton");
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            scene.WindowsInput.SetValue("Move", new Vector2(0f, 1f));
            Play.Seconds(0.5f);
            Assert.True(Vector3.Distance(at, RigPosition(scene)) > 0.5f);
        }

        [Fact]
        public void AmbientAudioStopsDuringA360VideoAndResumesAfter()
        {
            var scene = Play.SceneInNormalPlay();
            // The ambient source sits on the player object and is playing in normal play.
            var audio = scene.Player.GetComponent<AudioSource>();
            Assert.True(audio.isPlaying);

            // A PlayVideo360 event with any YouTube URL enters the 360 state and stops the ambient
            // audio within a frame.
            GameEventManager.Invoke(GameEvent.PlayVideo360, new GameEventData("https://www.youtube.com/watch?v=abcdefghijk"));
            Play.Frames(1);
            Assert.IsType<Player360VideoState>(scene.Player.CurrentState);
            Assert.False(audio.isPlaying);

            // StopVideo360 returns to normal state and restarts the ambient audio within a frame.
            GameEventManager.Invoke(GameEvent.StopVideo360);
            Play.Frames(1);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.True(audio.isPlaying);
        }
    }
}
