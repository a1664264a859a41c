/*
 * Exercises info popups and the invisible wall on a fresh MainScene from Play. The helpers move
 * the Windows rig onto named scene objects or turn the camera toward them, and the tests then step
 * frames or seconds before checking which popups are active. Direct zones show their group when
 * the player enters. Gaze zones show a target only after the player has looked at it for a dwell
 * while inside the zone. A solid zone collider is switched to a trigger with a warning, and the
 * wall keeps blocking while its renderer is off.
 */
using ELSALIA.Platform;
using ELSALIA.Utility;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class InfoTests
    {
        private static void GoTo(Example.MainScene scene, string name)
        {
            scene.WindowsRig.transform.position = GameObject.Find(name).transform.position;
            // The frame lets physics report the trigger enter or exit caused by the teleport
            // before the caller's assertions run.
            Play.Frames(1);
        }

        private static void Face(Example.MainScene scene, string name)
        {
            Camera camera = scene.Platform.ActiveCamera;
            // The vector from the active camera to the target becomes a look rotation. No frame is
            // stepped here, so any gaze dwell is timed from the caller's next Seconds or Frames
            // call.
            Vector3 toTarget = GameObject.Find(name).transform.position - camera.transform.position;
            scene.WindowsRig.GetComponent<WindowsPlayerController>().ApplyLookRotation(Quaternion.LookRotation(toTarget));
        }

        [Fact]
        public void DirectZoneShowsTheWholeGroupOnEnterAndHidesItOnExit()
        {
            var scene = Play.Scene();
            GoTo(scene, "InfoDirectZone");
            // Entering the direct zone shows both group popups together, while the single-point
            // popup stays hidden.
            Assert.True(Play.Shown("InfoGroupPopupA") && Play.Shown("InfoGroupPopupB"));
            Assert.False(Play.Shown("InfoSinglePopup"));

            // Teleporting onto PlatformManager takes the rig out of the zone, and the frame inside
            // GoTo processes the exit.
            GoTo(scene, "PlatformManager");
            Assert.False(Play.Shown("InfoGroupPopupA") || Play.Shown("InfoGroupPopupB"));
        }

        [Fact]
        public void ADirectZoneHidesTheGroupOnlyWhenThePlayersLastColliderLeaves()
        {
            var scene = Play.Scene();
            // A second collider tagged Player, parented to the rig and offset 1.5 forward, puts
            // two player colliders in play at once.
            var hand = new GameObject("PlayerHand") { tag = "Player" };
            hand.transform.SetParent(scene.WindowsRig.transform, false);
            hand.transform.localPosition = new Vector3(0f, 1f, 1.5f);
            hand.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
            // The kinematic Rigidbody lets the hand's collider raise trigger events while it
            // follows the rig rather than being moved by physics.
            hand.AddComponent<Rigidbody>().isKinematic = true;
            GoTo(scene, "InfoDirectZone");
            Assert.True(Play.Shown("InfoGroupPopupA"));

            // At z 19.2 the hand, offset forward, still overlaps the zone, so the group must stay
            // shown because one player collider remains.
            scene.WindowsRig.transform.position = new Vector3(9.25f, 0f, 19.2f);
            Play.Frames(1);
            Assert.True(Play.Shown("InfoGroupPopupA"));

            // At z 18 the hand leaves as well; the last player collider is out, so the group
            // hides.
            scene.WindowsRig.transform.position = new Vector3(9.25f, 0f, 18f);
            Play.Frames(1);
            Assert.False(Play.Shown("InfoGroupPopupA"));
        }

        [Fact]
        public void InGazeZoneAPointShowsAfterTheDwellAndHidesWhenLookingAwayButNotOutsideTheZone()
        {
            var scene = Play.Scene();
            // From the start position, outside the gaze zone, a full second of looking at the
            // point shows nothing.
            Face(scene, "InfoSinglePoint");
            Play.Seconds(1f);
            Assert.False(Play.Shown("InfoSinglePopup"));

            GoTo(scene, "InfoGazeZone");
            Face(scene, "InfoSinglePoint");
            // The dwell falls between 0.4 and 0.6 seconds: the popup is still hidden at 0.4 and
            // shown after 0.2 more.
            Play.Seconds(0.4f);
            Assert.False(Play.Shown("InfoSinglePopup"));
            Play.Seconds(0.2f);
            Assert.True(Play.Shown("InfoSinglePopup"));

            // Looking at the wall hides the popup within one frame, with no dwell on hiding.
            Face(scene, "InfoWall");
            Play.Frames(1);
            Assert.False(Play.Shown("InfoSinglePopup"));
        }

        [Fact]
        public void GazeOnAGroupPointShowsTheGroupHidingTheOldTargetAndLeavingTheZoneHidesIt()
        {
            var scene = Play.Scene();
            GoTo(scene, "InfoGazeZone");
            Face(scene, "InfoSinglePoint");
            // At 0.6 seconds the dwell has passed, so the single popup is showing before the gaze
            // moves.
            Play.Seconds(0.6f);

            Face(scene, "InfoGroupPointB");
            // One frame after the gaze moves to a group point, the old target is hidden, before
            // the new dwell has finished.
            Play.Frames(1);
            Assert.False(Play.Shown("InfoSinglePopup"));
            // After the dwell, the whole group shows, including popup A, whose point was never
            // looked at.
            Play.Seconds(0.6f);
            Assert.True(Play.Shown("InfoGroupPopupA") && Play.Shown("InfoGroupPopupB"));

            GoTo(scene, "PlatformManager");
            Assert.False(Play.Shown("InfoGroupPopupA") || Play.Shown("InfoGroupPopupB"));
        }

        [Fact]
        public void ASolidZoneColliderIsMadeATriggerWithAWarning()
        {
            // No time is stepped, so both the trigger conversion and its warning must happen while
            // the scene is built.
            Play.Scene();

            Assert.True(GameObject.Find("InfoGazeZone").GetComponent<Collider>().isTrigger);
            // The warning starts with the component name in brackets and the object name; the
            // prefix match ignores the rest.
            Assert.Contains(Play.Warnings(), w => w.StartsWith("[InfoPopupTriggerZone] InfoGazeZone:"));
        }

        [Fact]
        public void InvisibleWallHidesAndShowsItsRenderersWhileItsColliderStillBlocks()
        {
            var scene = Play.SceneInNormalPlay();
            var wall = GameObject.Find("InfoWall");
            // Disabling only the renderer leaves the collider in place for the movement check
            // below.
            wall.GetComponent<InvisibleWallController>().DisableRenderer();
            Assert.False(wall.GetComponent<Renderer>().enabled);

            GoTo(scene, "InfoDirectZone");
            scene.WindowsInput.SetValue("Move", new Vector2(1f, 0f));
            Play.Seconds(1f);
            // One second of moving right from the direct zone must leave the rig at x 9.3 to two
            // decimals, which the test takes as the unseen wall blocking it.
            Assert.Equal(9.3f, scene.WindowsRig.transform.position.x, 2);

            wall.GetComponent<InvisibleWallController>().EnableRenderer();
            Assert.True(wall.GetComponent<Renderer>().enabled);
        }
    }
}
