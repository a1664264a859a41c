/*
 * Checks the intro sequence, from the credit panel through language choice to NormalState, on both
 * the Windows rig and the VR rig. Each test builds a fresh scene and steps game time with Play. It
 * drives the intro by clicking buttons, queueing Interact presses, pressing a controller trigger
 * or raising a GameEventManager event directly, then checks panels, the player's state,
 * localization and UI pointers. From the timings, the credit is still shown at 1 second and gone
 * by 2.2. A press made right after the language choice is ignored, while one made 1.1 seconds
 * later completes the intro.
 */
using ELSALIA.Platform;
using HurricaneVR.Framework.ControllerInput;
using HurricaneVR.Framework.Core.UI;
using I2.Loc;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class IntroTests
    {
        [Fact]
        public void IntroGoesFromCreditThroughLanguageToNormalPlay()
        {
            var scene = Play.Scene();
            int languageEvents = 0;
            // Counting LanguageSelected raises lets the test require exactly one raise per click.
            GameEventManager.AddListener(GameEvent.LanguageSelected, _ => languageEvents++);

            // At 1 second the credit is up; after 1.2 more it has given way to the language panel.
            Play.Seconds(1f);
            Assert.True(Play.Shown("CreditPanel"));
            Play.Seconds(1.2f);
            Assert.False(Play.Shown("CreditPanel"));
            Assert.True(Play.Shown("LanguagePanel"));

            Play.Click("EnglishButton");
            Assert.Equal("English", LocalizationManager.CurrentLanguage);
            Assert.Equal(1, languageEvents);
            Assert.True(Play.Shown("IntroText_English"));
            Assert.False(Play.Shown("IntroText_Chinese"));

            // The 1.1 second wait passes the post-choice guard, and two frames are stepped before
            // checking that the queued Interact completed the intro.
            Play.Seconds(1.1f);
            scene.WindowsInput.QueueButton("Interact");
            Play.Frames(2);

            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.False(Play.Shown("IntroUI"));
            Assert.True(scene.WindowsRig.GetComponent<WindowsPlayerController>().movementEnabled);
            Assert.True(scene.Player.GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void IntroOnVRShowsHandPointersAndATriggerPressCompletesIt()
        {
            // With vr set, the scene uses the VR rig. By 2.2 seconds the language panel is up, and
            // every HVRUIPointer under the rig, inactive ones included through the true argument,
            // must be enabled.
            var scene = Play.Scene(vr: true);
            Play.Seconds(2.2f);
            var pointers = scene.VRRig.GetComponentsInChildren<HVRUIPointer>(true);
            Assert.All(pointers, p => Assert.True(p.enabled));

            Play.Click("EnglishButton");
            Play.Seconds(1.1f);
            // On VR, the right controller's trigger completes the intro; once normal play starts,
            // the same pointers must be disabled.
            scene.RightController.SetButton(HVRButtons.Trigger, true);
            Play.Frames(1);

            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.All(pointers, p => Assert.False(p.enabled));
        }

        [Fact]
        public void PressDuringTheGuardAfterChoosingLanguageIsIgnored()
        {
            var scene = Play.Scene();
            Play.Seconds(2.2f);
            Play.Click("ChineseButton");
            Assert.True(Play.Shown("IntroText_Chinese"));

            // A press queued straight after the choice, followed by 0.5 seconds of play, leaves
            // the player in IntroState with the intro panel shown.
            scene.WindowsInput.QueueButton("Interact");
            Play.Seconds(0.5f);

            Assert.IsType<IntroState>(scene.Player.CurrentState);
            Assert.True(Play.Shown("IntroPanel"));
        }

        [Fact]
        public void DoublePressSkipsCreditButSinglePressDoesNot()
        {
            var scene = Play.Scene();
            Play.Seconds(0.5f);
            // One Interact press at 0.5 seconds leaves the credit still shown a further 0.5
            // seconds later.
            scene.WindowsInput.QueueButton("Interact");
            Play.Seconds(0.5f);
            Assert.True(Play.Shown("CreditPanel"));

            // Two presses queued together skip the credit, reaching the language panel within four
            // frames.
            scene.WindowsInput.QueueButton("Interact");
            scene.WindowsInput.QueueButton("Interact");
            Play.Frames(4);
            Assert.True(Play.Shown("LanguagePanel"));
        }

        [Fact]
        public void LanguageChosenDuringCreditDoesNotAdvanceTheIntro()
        {
            Play.Scene();
            Play.Seconds(0.5f);

            // Raising IntroLanguageSelected during the credit does not count as a choice. Once the
            // credit ends, the language panel is shown and the intro text panel is not.
            GameEventManager.Invoke(GameEvent.IntroLanguageSelected);
            Play.Seconds(1.8f);

            Assert.True(Play.Shown("LanguagePanel"));
            Assert.False(Play.Shown("IntroPanel"));
        }
    }
}
