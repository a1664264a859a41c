/*
 * Divination tests drive the fortune-telling mini game through the Windows Interact button and UI
 * clicks, then check its state machine, the thrown blocks' physics, its UI texts and the fade and
 * teleport around it. The helpers share one pattern: StartedScene reaches the introduction,
 * ThrowRound plays one pick-up-and-throw round, and ExpectedRound reads each block's resting
 * orientation to compute the term the game should report. The tests then compare the on-screen
 * strings with localized keys built from that term, so the expected values come from where the
 * blocks actually landed.
 */
using System;
using ELSALIA.DivinationSystem;
using ELSALIA.Platform;
using Example;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = ELSALIA.DivinationSystem.DivinationSystem.DivinationGameState;

namespace Game.Tests
{
    public class DivinationTests
    {
        /// <summary>
        /// The system is looked up by scene object name on every access, so each test reads the
        /// instance in its current scene.
        /// </summary>
        private static DivinationSystem System => GameObject.Find("DivinationSystem").GetComponent<DivinationSystem>();

        private static Transform Jiao(int i) => GameObject.Find("DivinationJiao" + i).transform;

        /// <summary>
        /// Queues one Interact press and runs two frames so the input is seen and handled before
        /// the next assertion.
        /// </summary>
        private static void Press(MainScene scene)
        {
            scene.WindowsInput.QueueButton("Interact");
            Play.Frames(2);
        }

        /// <summary>
        /// Polls at most seconds × 60 frames and stops early once the condition holds. For example,
        /// 5.5 seconds allows up to 330 frames. The final assert fails the test with "timed out" if
        /// the condition never became true.
        /// </summary>
        private static void StepUntil(Func<bool> done, float seconds)
        {
            for (int i = 0; i < seconds * 60f && !done(); i++)
            {
                Play.Frames(1);
            }

            Assert.True(done(), "timed out");
        }

        /// <summary>From normal play, the start button takes the player into the introduction.</summary>
        private static MainScene StartedScene(bool singleRound = false)
        {
            MainScene scene = Play.SceneInNormalPlay();
            // Single round mode must be set before the start click, so the run ends after one
            // throw.
            if (singleRound)
            {
                System.Set("gameMode", DivinationSystem.DivinationMode.SingleRound);
            }

            Play.Click("DivinationStartButton");
            // The introduction is reached only after the start fade and teleport, so the state is
            // checked after that wait.
            Play.Seconds(3.6f);
            Assert.Equal(State.Introduction, System.CurrentState);
            return scene;
        }

        /// <summary>The round's term as the rule reads the resting blocks: a block is flat side up unless its convex side (+Y) is up.</summary>
        private static string ExpectedRound()
        {
            // A block counts as flat when its up vector's y is below 0.85. For example, up.y
            // values of 0.9 and -0.2 give flat = 1, which yields ShengJiao. Two flat blocks give
            // XiaoJiao, and none give YinJiao.
            int flat = (Jiao(1).up.y < 0.85f ? 1 : 0) + (Jiao(2).up.y < 0.85f ? 1 : 0);
            return flat == 0 ? "YinJiao" : flat == 1 ? "ShengJiao" : "XiaoJiao";
        }

        /// <summary>Picks the blocks up, throws them and waits for the round's result; returns its term.</summary>
        internal static string ThrowRound(MainScene scene)
        {
            Press(scene);
            // The wait covers the pick-up, so the second press lands in HoldingJiao rather than
            // being ignored.
            Play.Seconds(1.1f);
            Assert.Equal(State.HoldingJiao, System.CurrentState);
            Press(scene);
            StepUntil(() => System.CurrentState == State.RecordingResult, 5.5f);
            // The term is read as soon as RecordingResult starts, while the blocks are still where
            // the game read them.
            string term = ExpectedRound();
            StepUntil(() => Play.Shown("DivinationRoundResult"), 2.5f);
            // The round text must equal the localized "Divination/<term>Result" string.
            Assert.Equal(LocalizationManager.GetTranslation("Divination/" + term + "Result"), Play.TextOf("DivinationRoundResultText"));
            return term;
        }

        [Fact]
        public void StartButtonFadesTeleportsAndShowsTheIntro()
        {
            MainScene scene = Play.SceneInNormalPlay();
            int starts = 0;
            // The listener counts StartDivinationSystem events, so the test can prove that exactly
            // one start fired per click.
            GameEventManager.AddListener(GameEvent.StartDivinationSystem, _ => starts++);
            Play.Click("Video2DPlayButton");
            Play.Seconds(1f);
            // A 2D video is playing first, so the test can check that starting the game stops it.
            Assert.Equal(ActiveVideoPlayer.Flat2D, HisPlayerCentralManager.Instance.ActiveType);

            Play.Click("DivinationStartButton");
            Assert.Equal(1, starts);
            Assert.IsType<DivinationState>(scene.Player.CurrentState);
            Assert.Equal(ActiveVideoPlayer.None, HisPlayerCentralManager.Instance.ActiveType);
            Play.Seconds(0.5f);
            // Partway through the fade, alpha must be between 0.3 and 0.99, which proves a fade is
            // running rather than a jump.
            Assert.InRange(GameObject.Find("FadeCanvas").GetComponent<CanvasGroup>().alpha, 0.3f, 0.99f);

            Play.Seconds(3.1f);
            // After the fade the Windows rig must stand within 0.01 of DivinationSpot, the intro
            // must be visible, the counter must be reset and player movement must be off.
            Assert.True(Vector3.Distance(GameObject.Find("DivinationSpot").transform.position, scene.WindowsRig.transform.position) < 0.01f);
            Assert.True(Play.Shown("DivinationIntro"));
            Assert.Equal("0", Play.TextOf("DivinationShengJiaoCount"));
            Assert.Equal(0f, GameObject.Find("FadeCanvas").GetComponent<CanvasGroup>().alpha);
            Assert.False(scene.WindowsRig.GetComponent<WindowsPlayerController>().movementEnabled);
        }

        [Fact]
        public void WalkingIntoTheZoneStartsOnlyWhileIdleAndNotWithinItsCooldown()
        {
            MainScene scene = Play.SceneInNormalPlay();
            int starts = 0;
            GameEventManager.AddListener(GameEvent.StartDivinationSystem, _ => starts++);
            Vector3 zone = GameObject.Find("DivinationStartZone").transform.position;

            // Entering the zone, stepping 3 units out and re-entering must still fire only one
            // start, because the second entry comes while the game is no longer idle.
            scene.WindowsRig.transform.position = zone;
            Play.Frames(2);
            scene.WindowsRig.transform.position = zone + new Vector3(3f, 0f, 0f);
            Play.Frames(2);
            scene.WindowsRig.transform.position = zone;
            Play.Frames(2);
            Assert.Equal(1, starts);

            // After 11 seconds the game still sits in Introduction, so entering again stays
            // ignored and the count remains 1.
            Play.Seconds(11f);
            Assert.Equal(State.Introduction, System.CurrentState);
            scene.WindowsRig.transform.position = zone;
            Play.Frames(2);
            Assert.Equal(1, starts);
        }

        [Fact]
        public void ThreeThrowsAreReadFromTheRestingBlocksAndAveragedIntoTheFortune()
        {
            MainScene scene = StartedScene();
            Vector3 hand = GameObject.Find("DivinationHandPoint").transform.position;
            int score = 0;
            string term = null;
            // Each round is scored from the resting blocks: ShengJiao is 3, XiaoJiao is 2 and
            // YinJiao is 1, so three rounds sum to between 3 and 9.
            for (int round = 1; round <= 3; round++)
            {
                Press(scene);
                Play.Seconds(1.1f);
                Assert.True(Play.Shown("DivinationThrowHint"));
                // While held, block 1 sits 0.1 units from the hand point, compared to 3 decimal
                // places.
                Assert.Equal(0.1f, Vector3.Distance(hand, Jiao(1).position), 3);

                Press(scene);
                StepUntil(() => System.CurrentState == State.RecordingResult, 5f);
                // Both blocks must rest between heights 0 and 0.1, and block 1 must land more than
                // 0.2 units ahead of the hand in +x.
                Assert.All(new[] { Jiao(1), Jiao(2) }, j => Assert.InRange(j.position.y, 0f, 0.1f));
                Assert.True(Jiao(1).position.x > hand.x + 0.2f, "the block flew forward");
                term = ExpectedRound();
                score += term == "ShengJiao" ? 3 : term == "XiaoJiao" ? 2 : 1;

                StepUntil(() => Play.Shown("DivinationRoundResult"), 2.5f);
                Assert.Equal(LocalizationManager.GetTranslation("Divination/" + term + "Result"), Play.TextOf("DivinationRoundResultText"));
                // The three counters together must equal the number of rounds thrown so far, so
                // each throw is counted once in exactly one bucket.
                int counted = int.Parse(Play.TextOf("DivinationShengJiaoCount")) + int.Parse(Play.TextOf("DivinationXiaoJiaoCount")) +
                              int.Parse(Play.TextOf("DivinationYinJiaoCount"));
                Assert.Equal(round, counted);
                Press(scene);
                Play.Seconds(0.6f);
            }

            Assert.True(Play.Shown("DivinationResult"));
            // The fortune comes from the summed score: 9 or more is DaJi, 6 to 8 is ZhongJi and
            // below 6 is XiaoJi. For example, ShengJiao, ShengJiao and XiaoJiao sum to 8, giving
            // ZhongJi with {[Score]} replaced by 8.
            string fortune = score >= 9 ? "DaJi" : score >= 6 ? "ZhongJi" : "XiaoJi";
            Assert.Equal(LocalizationManager.GetTranslation("Divination/" + fortune).Replace("{[Score]}", score.ToString()),
                Play.TextOf("DivinationResultText"));
            // The last round's name is its localized term with any trailing colon and whitespace
            // trimmed.
            Assert.Equal(LocalizationManager.GetTranslation(term).TrimEnd(':').Trim(), Play.TextOf("DivinationLastRoundName"));
            // The exit button starts disabled and becomes clickable within 2 seconds of the
            // result.
            Assert.False(GameObject.Find("DivinationExitButton").GetComponent<Button>().interactable);
            Play.Seconds(2f);
            Assert.True(GameObject.Find("DivinationExitButton").GetComponent<Button>().interactable);
        }

        [Fact]
        public void PressesWhileTheBlocksMoveFlyOrAreReadAreIgnored()
        {
            MainScene scene = StartedScene();
            Press(scene);
            Play.Seconds(0.5f);
            // A press 0.5 seconds into the pick-up must not cut it short or start a throw, so the
            // state is still HoldingJiao.
            Press(scene);
            Play.Seconds(0.6f);
            Assert.Equal(State.HoldingJiao, System.CurrentState);

            Press(scene);
            Play.Seconds(0.3f);
            // A press 0.3 seconds into the throw leaves the game in WaitingForResult.
            Press(scene);
            Assert.Equal(State.WaitingForResult, System.CurrentState);
            StepUntil(() => System.CurrentState == State.RecordingResult, 5f);
            // A press while the result is being read must not dismiss the round result, which is
            // still shown a second later.
            Press(scene);
            StepUntil(() => Play.Shown("DivinationRoundResult"), 2.5f);
            Play.Seconds(1f);
            Assert.True(Play.Shown("DivinationRoundResult"));
        }

        [Fact]
        public void BlocksThatNeverComeToRestAreReadAfterTheTimeout()
        {
            MainScene scene = StartedScene();
            Press(scene);
            Play.Seconds(1.1f);
            // Removing the floor means the blocks never come to rest, so only the timeout can end
            // WaitingForResult.
            GameObject.Find("Floor").SetActive(false);
            Press(scene);

            Play.Seconds(4.9f);
            Assert.Equal(State.WaitingForResult, System.CurrentState);
            // At 4.9 seconds the game is still waiting, and it must move on within a further 12
            // frames, so the timeout sits close to 5 seconds.
            StepUntil(() => System.CurrentState == State.RecordingResult, 0.2f);
            Assert.True(Jiao(1).position.y < -10f, "the block fell through where the floor was");
            string term = ExpectedRound();
            StepUntil(() => Play.Shown("DivinationRoundResult"), 2.5f);
            Assert.Equal(LocalizationManager.GetTranslation("Divination/" + term + "Result"), Play.TextOf("DivinationRoundResultText"));
        }

        [Fact]
        public void RestartGoesBackToTheIntroAndExitFadesAndReturnsThePlayer()
        {
            MainScene scene = StartedScene(singleRound: true);
            ThrowRound(scene);
            Press(scene);
            Play.Seconds(2.1f);
            // In single round mode, one throw plus a press leads to GameOver.
            Assert.Equal(State.GameOver, System.CurrentState);

            // Restart must hide the result, show the intro again and reset all three counters to
            // "0".
            Play.Click("DivinationRestartButton");
            Assert.True(Play.Shown("DivinationIntro"));
            Assert.False(Play.Shown("DivinationResult"));
            Assert.All(new[] { "DivinationShengJiaoCount", "DivinationXiaoJiaoCount", "DivinationYinJiaoCount" },
                count => Assert.Equal("0", Play.TextOf(count)));

            ThrowRound(scene);
            Press(scene);
            Play.Seconds(2.1f);
            int ends = 0;
            // The end listener is added only after the second round, so it counts only the exit.
            GameEventManager.AddListener(GameEvent.EndDivinationSystem, _ => ends++);
            Play.Click("DivinationExitButton");
            Play.Seconds(0.5f);
            Assert.InRange(GameObject.Find("FadeCanvas").GetComponent<CanvasGroup>().alpha, 0.3f, 0.99f);
            // Midway through the exit fade, EndDivinationSystem has not fired yet. It fires once
            // the fade completes, before the player returns to NormalState at
            // DivinationReturnPoint with movement restored.
            Assert.Equal(0, ends);

            Play.Seconds(1.8f);
            Assert.Equal(1, ends);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.Equal(State.Idle, System.CurrentState);
            Assert.True(Vector3.Distance(GameObject.Find("DivinationReturnPoint").transform.position, scene.WindowsRig.transform.position) < 0.01f);
            Assert.True(scene.WindowsRig.GetComponent<WindowsPlayerController>().movementEnabled);
            Assert.False(Play.Shown("DivinationResult"));
            Assert.Equal(0f, GameObject.Find("FadeCanvas").GetComponent<CanvasGroup>().alpha);
        }
    }
}
