/*
 * Checks the guide robot's state machine through player movement alone: each test puts the player
 * rig at a point or a named zone, advances frames, then asserts the robot's state, its position,
 * and the text on its dialogue canvas. Put advances two frames after every move so that trigger
 * callbacks have run before the next assertion. RunUntil polls CurrentState frame by frame, so the
 * tests can wait on a transition rather than guessing its timing. Later tests also cover missing
 * welcome data and a pause requested by the divination game.
 */
using ELSALIA.DivinationSystem;
using ELSALIA.RobotGuideSystem;
using Example;
using UnityEngine;
using Xunit;
using State = ELSALIA.RobotGuideSystem.RobotGuideSystem.RobotGuideState;

namespace Game.Tests
{
    public class RobotTests
    {
        /// <summary>
        /// Reads the singleton on every access, so each test sees the robot of the scene it just
        /// loaded.
        /// </summary>
        private static RobotGuideSystem Robot => RobotGuideSystem.Instance;

        private static Vector3 RobotPosition => Robot.transform.position;

        /// <summary>
        /// Returns the text currently shown by the robot's dialogue label, so a test can compare
        /// one spoken line at a time.
        /// </summary>
        private static string Said => Play.TextOf("RobotDialogueText");

        /// <summary>Puts the player rig at a point, as the example's goto does, and lets triggers fire.</summary>
        private static void Put(MainScene scene, Vector3 position)
        {
            scene.WindowsRig.transform.position = position;
            Play.Frames(2);
        }

        /// <summary>
        /// Moves the rig onto the zone object's own position, which places it inside that zone's
        /// trigger.
        /// </summary>
        private static void Enter(MainScene scene, string zone)
        {
            Put(scene, GameObject.Find(zone).transform.position);
        }

        /// <summary>
        /// Polls one frame at a time and stops as soon as the state matches. The assert fails only
        /// if the budget runs out first.
        /// </summary>
        private static void RunUntil(State state, float maxSeconds = 8f)
        {
            // The budget counts 60 frames per second, so the default of 8 seconds allows up to 480
            // frames.
            for (int i = 0; i < maxSeconds * 60 && Robot.CurrentState != state; i++)
            {
                Play.Frames(1);
            }

            // If the state was never reached, this fails and reports the state the robot is
            // actually in.
            Assert.Equal(state, Robot.CurrentState);
        }

        [Fact]
        public void RobotWaitsThenFliesInFrontSpeaksTheWelcomeAndFollowsAroundThePlayer()
        {
            // The player stands 4 units behind the robot on z, at -2 against the robot's 2, so
            // nothing has triggered yet and the robot stays idle at its spawn point.
            MainScene scene = Play.SceneInNormalPlay();
            Put(scene, new Vector3(24f, 0f, -2f));
            Play.Seconds(1f);
            Assert.Equal(State.Idle, Robot.CurrentState);
            Assert.Equal(new Vector3(24f, 0f, 2f), RobotPosition);

            // Stepping to (25.5, 0, 2) sets off the welcome flight in the same two frames.
            Put(scene, new Vector3(25.5f, 0f, 2f));
            Assert.Equal(State.FlyingToWelcomePlayer, Robot.CurrentState);
            RunUntil(State.PlayingWelcomeDialogue, 2f);
            // The robot stops 2 units ahead of the player on z, at z = 4 against the player's 2.
            Assert.InRange(Vector3.Distance(RobotPosition, new Vector3(25.5f, 0f, 4f)), 0f, 0.5f);
            Assert.True(Play.Shown("RobotDialogueCanvas"));
            Assert.Equal("Hello! I am your guide robot.", Said);
            // The first welcome line stays up for 4 seconds before the second one replaces it.
            Play.Seconds(4f);
            Assert.Equal("I will follow you. Let's explore together!", Said);

            // After a further 12 seconds the dialogue is over and the canvas is hidden, and the
            // robot has settled 4 units behind the player, at z = -2.
            Play.Seconds(12f);
            Assert.Equal(State.FollowingIdle, Robot.CurrentState);
            Assert.False(Play.Shown("RobotDialogueCanvas"));
            Assert.InRange(Vector3.Distance(RobotPosition, new Vector3(25.5f, 0f, -2f)), 0f, 1f);

            // Turned toward the robot, the player has it in front: it steps aside, then goes behind.
            scene.WindowsInput.SetValue("Look", new Vector2(180f, 0f));
            // The 180-degree look input is applied for this single frame only. It is then zeroed
            // so that the turn does not keep going.
            Play.Frames(1);
            scene.WindowsInput.SetValue("Look", Vector2.zero);
            // Keeps the largest x distance from the player's line seen over 600 frames, which
            // shows the robot stepped sideways instead of flying straight through the player.
            float sideStep = 0f;
            for (int i = 0; i < 600; i++)
            {
                Play.Frames(1);
                sideStep = Mathf.Max(sideStep, Mathf.Abs(RobotPosition.x - 25.5f));
            }

            Assert.InRange(sideStep, 2f, 4f);
            // Now that the player faces -z, "behind" is +z, so the robot ends near z = 2 + 4 = 6.
            Assert.InRange(Vector3.Distance(RobotPosition, new Vector3(25.5f, 0f, 6f)), 0f, 1f);
        }

        [Fact]
        public void ZoneMarksVisitedAndTheRobotSpeaksItsLinesOnceOrEveryTime()
        {
            MainScene scene = Play.SceneInNormalPlay();
            Enter(scene, "RobotZone1");
            // The zone the player stands in hides its own indicator and greys its icon, while the
            // other zone's indicator stays shown.
            Assert.False(Play.Shown("RobotZone1Indicator"));
            Assert.Equal(Color.gray, GameObject.Find("RobotZone1Icon").GetComponent<SpriteRenderer>().color);
            Assert.True(Play.Shown("RobotZone2Indicator"));
            Assert.Equal(State.FlyingToDialogueZone, Robot.CurrentState);
            RunUntil(State.PlayingZoneDialogue);
            Assert.Equal("This is the first exhibition zone.", Said);
            RunUntil(State.FollowingIdle);
            // The zone is marked as played only once its dialogue has finished and the robot is
            // following again.
            Assert.True(Robot.HasZoneDialoguePlayed(DialogueZoneID.Zone1));

            // Zone1 plays once; Zone2 plays on every visit and is never marked played.
            Put(scene, new Vector3(24f, 0f, 6f));
            // Moving the rig out to (24, 0, 6) and back lets the zone trigger fire a second time.
            // Zone1 has already played, so the robot stays in one of the two follow states.
            Enter(scene, "RobotZone1");
            Play.Seconds(1f);
            Assert.True(Robot.CurrentState == State.FollowingIdle || Robot.CurrentState == State.FollowingPlayer);
            for (int visit = 0; visit < 2; visit++)
            {
                // Each visit leaves the zone first, so every entry counts as a new one.
                Put(scene, new Vector3(24f, 0f, 6f));
                Enter(scene, "RobotZone2");
                RunUntil(State.PlayingZoneDialogue);
                Assert.Equal("This is the second zone. Come back any time.", Said);
                RunUntil(State.FollowingIdle);
            }

            Assert.False(Robot.HasZoneDialoguePlayed(DialogueZoneID.Zone2));
        }

        [Fact]
        public void ANewZoneInterruptsButAnEnterWithinTheCooldownIsIgnored()
        {
            MainScene scene = Play.SceneInNormalPlay();
            // The three enters come 0.1 seconds apart. Zone1 interrupts Zone2, and the second
            // Zone2 enter falls inside the cooldown and is dropped, so the Zone1 line is the one
            // that plays.
            Enter(scene, "RobotZone2");
            Play.Seconds(0.1f);
            Enter(scene, "RobotZone1");
            Play.Seconds(0.1f);
            Enter(scene, "RobotZone2");
            RunUntil(State.PlayingZoneDialogue);
            Assert.Equal("This is the first exhibition zone.", Said);

            // After the Zone1 dialogue has run, the player leaves and enters Zone2 again; this
            // time it is no longer in the cooldown and it starts a flight.
            Put(scene, new Vector3(24f, 0f, 6f));
            Enter(scene, "RobotZone2");
            Assert.Equal(State.FlyingToDialogueZone, Robot.CurrentState);
            RunUntil(State.PlayingZoneDialogue);
            Assert.Equal("This is the second zone. Come back any time.", Said);
        }

        [Fact]
        public void AZoneEnteredWhileTheRobotReturnsToFollowStillGetsItsDialogue()
        {
            MainScene scene = Play.SceneInNormalPlay();
            Enter(scene, "RobotZone2");
            // Waits for the short window in which the robot heads back after the Zone2 dialogue. A
            // zone entered in that window still has to start a new flight.
            RunUntil(State.ReturningToFollow);

            Enter(scene, "RobotZone1");
            Assert.Equal(State.FlyingToDialogueZone, Robot.CurrentState);
            RunUntil(State.PlayingZoneDialogue);
            Assert.Equal("This is the first exhibition zone.", Said);
        }

        [Fact]
        public void WithoutWelcomeDataTheRobotWarnsAndFollows()
        {
            MainScene scene = Play.SceneInNormalPlay();
            // Clears the welcome data before the player walks up. Clearing the logs means the
            // assertion below sees only warnings raised from here on.
            Robot.Set("welcomeDialogueData", null);
            Play.Logs.Clear();
            Put(scene, new Vector3(25.5f, 0f, 2f));
            // Without the data, the robot skips the welcome dialogue and reaches FollowingPlayer
            // within 2 seconds.
            RunUntil(State.FollowingPlayer, 2f);

            Assert.Equal(new[] { "[RobotGuideSystem] Welcome dialogue data is not assigned!" }, Play.Warnings());
            Assert.False(Play.Shown("RobotDialogueCanvas"));
        }

        /// <summary>DivinationSystem pauses the robot on its start and resumes it on its exit.</summary>
        [Fact]
        public void DivinationPausesTheRobotUntilItsExit()
        {
            MainScene scene = Play.SceneInNormalPlay();
            Put(scene, new Vector3(25.5f, 0f, 2f));
            // The pause starts while the welcome dialogue is playing, so the test can check below
            // that the dialogue state is held rather than moved on.
            RunUntil(State.PlayingWelcomeDialogue, 2f);
            GameObject.Find("DivinationSystem").GetComponent<DivinationSystem>()
                .Set("gameMode", DivinationSystem.DivinationMode.SingleRound);

            Play.Click("DivinationStartButton");
            // After 3.6 seconds the divination game is running and the robot's canvas is hidden.
            Play.Seconds(3.6f);
            Assert.False(Play.Shown("RobotDialogueCanvas"));
            Vector3 paused = RobotPosition;
            DivinationTests.ThrowRound(scene);
            scene.WindowsInput.QueueButton("Interact");
            Play.Seconds(2.1f);
            // For the whole round and the 2.1 seconds after Interact, the position has not changed
            // and the state is still the welcome dialogue, which shows the robot is frozen rather
            // than reset.
            Assert.Equal(paused, RobotPosition);
            Assert.Equal(State.PlayingWelcomeDialogue, Robot.CurrentState);

            Play.Click("DivinationExitButton");
            // About 2.3 seconds after exit the player is back in NormalState. After 3 more seconds
            // the robot must be more than 5 units closer to the player than it was while paused.
            Play.Seconds(2.3f);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Play.Seconds(3f);
            Vector3 player = scene.WindowsRig.transform.position;
            Assert.True(Vector3.Distance(RobotPosition, player) < Vector3.Distance(paused, player) - 5f, "the robot follows again");
        }
    }
}
