/*
 * Exercises the video paths: YouTube and HISPlayer 360 videos, 2D and opera videos on a flat
 * stream, a muted environment loop that comes back after other videos and after a network drop,
 * and the fade canvas. NormalPlay fixes the video options and the clip length before the scene
 * starts, then leaves the intro. The tests observe events through Record, the active stream
 * through the single line DescribeStreams returns, and fade, skybox, audio and rig pose directly.
 * Timings are asserted with Play.Seconds between steps, so each wait marks one point in a
 * transition.
 */
using System.Collections.Generic;
using System.Linq;
using ELSALIA.GallerySystem;
using Example;
using HISPlayerAPI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class VideoTests
    {
        private const string YoutubeUrl = "https://www.youtube.com/watch?v=abcdefghijk";
        private const string Url360 = "https://media.elsalia.local/360/harbour.m3u8";
        private const string DayUrl = "https://www.youtube.com/watch?v=ElsaliaDay3";
        private const string EnvironmentUrl = "https://media.elsalia.local/360/temple-ambience.m3u8";

        /// <summary>
        /// The video options and the clip length are set before the first waits, so they apply from
        /// the first frame. After that the English choice and an Interact press lead into
        /// NormalState.
        /// </summary>
        private static MainScene NormalPlay(bool hisPlayer360 = false, bool environmentLoop = false, float clipSeconds = 30f)
        {
            MainScene scene = Play.Scene();
            scene.SetVideoOptions(hisPlayer360, environmentLoop);
            // The clip length sets when an unlooped stream ends, which lets the end and loop tests
            // finish within a few seconds.
            HISPlayerManager.ClipSeconds = clipSeconds;
            Play.Seconds(2.1f);
            Play.Click("EnglishButton");
            Play.Seconds(1.1f);
            scene.WindowsInput.QueueButton("Interact");
            Play.Frames(2);
            return scene;
        }

        /// <summary>Raises PlayVideo360 as the gallery's items do: the asset's URL and the asset.</summary>
        private static void Play360(string url, bool loop = false)
        {
            // Builds the asset with its URL, its 360 flag and its loop flag set by name. The event
            // then carries the URL and the asset, the pair a receiver needs.
            YouTubeVideoSO so = new YouTubeVideoSO { name = "Test360" }
                .Set("youtubeURL", url)
                .Set("is360Video", true)
                .Set("loopPlayback", loop);
            GameEventManager.Invoke(GameEvent.PlayVideo360, new GameEventData(so.YoutubeURL, so));
        }

        private static List<GameEvent> Record(params GameEvent[] events)
        {
            var seen = new List<GameEvent>();
            foreach (GameEvent e in events)
            {
                // The foreach variable is a new variable on each pass, so every listener records
                // its own event rather than the last one in the list.
                GameEventManager.AddListener(e, _ => seen.Add(e));
            }

            return seen;
        }

        private static void Press(MainScene scene)
        {
            // Queues Interact and allows two frames, enough for the press to be read and acted on.
            scene.WindowsInput.QueueButton("Interact");
            Play.Frames(2);
        }

        private static string Stream()
        {
            // SingleOrDefault throws if more than one stream is listed, which also checks that
            // only one is playing. No stream gives the empty string.
            return HISPlayerManager.DescribeStreams().SingleOrDefault() ?? "";
        }

        private static float FadeAlpha()
        {
            return GameObject.Find("FadeCanvas").GetComponent<CanvasGroup>().alpha;
        }

        [Fact]
        public void YouTube360PlaysInThe360StateAndAPressRestoresNormalPlay()
        {
            var scene = NormalPlay();
            var audio = scene.Player.GetComponent<AudioSource>();
            var camera = scene.WindowsRig.GetComponentInChildren<Camera>();
            int started = 0;
            // Counts OnVideoStarted, which shows below that the video starts exactly once.
            scene.Player.youtubePlayer.events.OnVideoStarted.AddListener(() => started++);

            Play.Click("MapBooth8DayButton");
            // Move and Look are applied while the video starts. The rig must not move on z, but
            // the 20-degree look must still turn it.
            scene.WindowsInput.SetValue("Move", new Vector2(0f, 1f));
            scene.WindowsInput.SetValue("Look", new Vector2(20f, 0f));
            Play.Frames(1);
            scene.WindowsInput.SetValue("Look", Vector2.zero);
            Play.Seconds(1f);
            scene.WindowsInput.SetValue("Move", Vector2.zero);

            Assert.IsType<Player360VideoState>(scene.Player.CurrentState);
            Assert.True(Play.Shown("YoutubePlayer") && Play.Shown("YoutubePlayerCanvas"));
            Assert.Equal(1, started);
            // While the 360 video plays, the camera renders only the watch360 layer and the
            // ambient audio is stopped.
            Assert.Equal(scene.Player.watch360Layer.value, camera.cullingMask);
            Assert.False(audio.isPlaying);
            Assert.Equal(0f, scene.WindowsRig.transform.position.z, 2);
            Assert.Equal(20f, scene.WindowsRig.transform.eulerAngles.y, 1);

            Press(scene);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.False(Play.Shown("YoutubePlayer") || Play.Shown("YoutubePlayerCanvas"));
            Assert.Equal(scene.Player.normalLayer.value, camera.cullingMask);
            // The press restores the normal layer, resets the yaw to 0 and restarts the audio. The
            // backward move afterwards proves movement is unlocked again.
            Assert.Equal(0f, scene.WindowsRig.transform.eulerAngles.y, 1);
            Assert.True(audio.isPlaying);
            scene.WindowsInput.SetValue("Move", new Vector2(0f, -1f));
            Play.Seconds(0.5f);
            Assert.True(scene.WindowsRig.transform.position.z < -0.5f);
        }

        [Fact]
        public void APreloadedYouTubeUrlPlaysWithoutExtractingAgainAndStopVideo360EndsIt()
        {
            var scene = NormalPlay();
            Play.Logs.Clear();
            // Preloads the same URL that is played next, so the play logs the preloaded path and
            // skips the extraction.
            GameEventManager.Invoke(GameEvent.PreloadVideo360, new GameEventData(YoutubeUrl));
            Play.Frames(1);
            Play360(YoutubeUrl);
            Play.Seconds(1f);
            GameEventManager.Invoke(GameEvent.StopVideo360);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            // A second URL that was never preloaded takes the extraction path. Both plays must log
            // a start.
            Play360("https://youtu.be/zyxwvutsrqp");
            Play.Seconds(1f);

            Assert.True(Play.Logged("Using preloaded direct stream URL"));
            Assert.True(Play.Logged("Extracting direct stream URL"));
            Assert.Equal(2, Play.Logs.Count(l => l.Message.Contains("[YoutubePlayer] Video started")));
        }

        [Fact]
        public void HisPlayer360FadesTeleportsLoadsPlaysAndTwoPressesReturnToTheEntryPose()
        {
            var scene = NormalPlay(hisPlayer360: true);
            var audio = scene.Player.GetComponent<AudioSource>();
            // Records the whole sequence from loading to stop, so the order can be compared at the
            // end.
            var seen = Record(GameEvent.Video360LoadingStart, GameEvent.Video360LoadingEnd, GameEvent.TryStopVideo360,
                GameEvent.ConfirmStopVideo360, GameEvent.StopVideo360);
            scene.WindowsRig.transform.position = new Vector3(-2f, 0f, 1f);
            Play.Frames(1);

            Play.Click("MapBooth8DayButton");
            // By 0.3 seconds the fade is fully opaque. By 0.8 seconds the rig stands at (17.5, 0,
            // 15.5) and the loading panel and loading skybox are shown.
            Play.Seconds(0.3f);
            Assert.Equal(1f, FadeAlpha(), 2);
            Play.Seconds(0.5f);
            Assert.True(Vector3.Distance(new Vector3(17.5f, 0f, 15.5f), scene.WindowsRig.transform.position) < 0.01f);
            Assert.True(Play.Shown("VideoLoadingPanel"));
            Assert.Equal("VideoLoadingSkybox", RenderSettings.skybox.name);
            Assert.False(audio.isPlaying);

            // By 1.4 seconds the stream is playing, the panel and the fade are gone, and the watch
            // skybox is on.
            Play.Seconds(0.6f);
            Assert.False(Play.Shown("VideoLoadingPanel"));
            Assert.Equal("Watch360Skybox", RenderSettings.skybox.name);
            Assert.StartsWith($"stream 0 on Stream360: playing {DayUrl}", Stream());
            Assert.Equal(0f, FadeAlpha(), 2);

            Press(scene);
            Assert.True(Play.Shown("VideoConfirmStopDialog"));
            // The 1.2-second wait moves the second press past the window in which presses are
            // ignored, so that press confirms the stop.
            Play.Seconds(1.2f);
            Press(scene);
            Assert.False(Play.Shown("VideoConfirmStopDialog"));
            // The stop fades in over about 0.3 seconds. By 0.8 seconds the player is back at the
            // entry pose with the normal skybox, no stream and the ambient audio playing.
            Play.Seconds(0.3f);
            Assert.Equal(1f, FadeAlpha(), 2);
            Play.Seconds(0.5f);

            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.True(Vector3.Distance(new Vector3(-2f, 0f, 1f), scene.WindowsRig.transform.position) < 0.01f);
            Assert.Equal("NormalSkybox", RenderSettings.skybox.name);
            Assert.Equal("", Stream());
            Assert.Equal(0f, FadeAlpha(), 2);
            Assert.True(audio.isPlaying);
            Assert.Equal(new[]
            {
                GameEvent.Video360LoadingStart, GameEvent.Video360LoadingEnd, GameEvent.TryStopVideo360,
                GameEvent.ConfirmStopVideo360, GameEvent.StopVideo360
            }, seen);
        }

        [Fact]
        public void TheStopDialogIgnoresAPressWithinASecondAndCancelsAfterFour()
        {
            var scene = NormalPlay(hisPlayer360: true);
            var seen = Record(GameEvent.CancelStopVideo360, GameEvent.ConfirmStopVideo360);
            Play360(Url360);
            Play.Seconds(2f);

            // A press 0.5 seconds after the dialog opens is ignored. After 3.5 more seconds, 4
            // seconds in total, the dialog cancels itself and the video keeps playing.
            Press(scene);
            Play.Seconds(0.5f);
            Press(scene);
            Assert.True(Play.Shown("VideoConfirmStopDialog"));
            Play.Seconds(3.5f);

            Assert.False(Play.Shown("VideoConfirmStopDialog"));
            Assert.Equal(new[] { GameEvent.CancelStopVideo360 }, seen);
            Assert.IsType<HisPlayer360VideoState>(scene.Player.CurrentState);
            Assert.Contains("playing", Stream());
        }

        [Fact]
        public void WithNoRootTheLoadingAndStopCanvasesHideThemselvesAndShowAgainForTheNextVideo()
        {
            var scene = NormalPlay(hisPlayer360: true);
            // With both roots cleared, each listener has to hide and show its own canvas. They
            // must hide after the stop and show again for the next video.
            GameObject.Find("VideoLoadingCanvas").GetComponent<Video360LoadingCanvasListener>().Set("loadingRoot", null);
            GameObject.Find("VideoConfirmStopCanvas").GetComponent<ConfirmStopVideo360CanvasListener>().Set("confirmRoot", null);
            Play360(Url360);
            Play.Seconds(2f);
            Press(scene);
            Play.Seconds(1.2f);
            Press(scene);
            Play.Seconds(1f);
            Assert.False(Play.Shown("VideoLoadingCanvas"));
            Assert.False(Play.Shown("VideoConfirmStopCanvas"));

            Play360(Url360);
            Play.Seconds(0.9f);
            Assert.True(Play.Shown("VideoLoadingCanvas"));
            Play.Seconds(1.1f);
            Press(scene);
            Assert.True(Play.Shown("VideoConfirmStopCanvas"));
        }

        [Fact]
        public void At360EndTheStateStopsByItselfUnlessTheAssetLoops()
        {
            var scene = NormalPlay(hisPlayer360: true, clipSeconds: 3f);
            Play360(Url360);
            // With a 3-second clip, 5 seconds is enough for an unlooped video to end by itself.
            // The rig then returns to its start at the origin.
            Play.Seconds(5f);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.True(scene.WindowsRig.transform.position.magnitude < 0.01f);

            var started = Record(GameEvent.Video360Started);
            // With looping on, the video starts a second time within 5.5 seconds and the state
            // stays in the 360 video.
            Play360(Url360, loop: true);
            Play.Seconds(5.5f);
            Assert.IsType<HisPlayer360VideoState>(scene.Player.CurrentState);
            Assert.Equal(2, started.Count);
            Assert.Contains("playing", Stream());
        }

        [Fact]
        public void A360StreamErrorRaisesVideo360FailedAndTheStateFailsCleanly()
        {
            var scene = NormalPlay(hisPlayer360: true);
            var seen = Record(GameEvent.Video360Failed, GameEvent.Video360LoadingEnd);
            // A URL that is not valid makes the stream fail. Failed is raised before LoadingEnd,
            // so the loading panel is still cleared.
            Play360("not a url");
            Play.Seconds(1.5f);

            Assert.Equal(new[] { GameEvent.Video360Failed, GameEvent.Video360LoadingEnd }, seen);
            Assert.Equal(Video360PlaybackState.Failed, scene.Player.hisPlayer360VideoState.PlaybackState);
            Assert.False(Play.Shown("VideoLoadingPanel"));

            // Even after a failure, the normal two-press stop leads back to NormalState, and the
            // playback state resets to Idle.
            Press(scene);
            Play.Seconds(1.2f);
            Press(scene);
            Play.Seconds(1f);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.Equal(Video360PlaybackState.Idle, scene.Player.hisPlayer360VideoState.PlaybackState);
            Assert.Equal("NormalSkybox", RenderSettings.skybox.name);
        }

        [Fact]
        public void The2DTriggerPlaysOnThe2DStreamAtMasterVolumeAndStopRestoresAmbientAudio()
        {
            var scene = NormalPlay();
            var audio = scene.Player.GetComponent<AudioSource>();
            // Sets the master volume first, so the 2D stream must start at 0.5, as the end of its
            // description shows.
            GameEventManager.Invoke(GameEvent.MasterVolumeSetRequested, new GameEventData(0.5f));
            var seen = Record(GameEvent.Video2DReady, GameEvent.Video2DStarted);

            Play.Click("Video2DPlayButton");
            Play.Seconds(1f);
            Assert.Equal(new[] { GameEvent.Video2DReady, GameEvent.Video2DStarted }, seen);
            Assert.Matches(@"^stream 0 on Stream2D: playing https://media\.elsalia\.local/2d/temple-festival\.mp4 .*volume 0\.5$", Stream());
            Assert.False(audio.isPlaying);

            Play.Click("Video2DStopButton");
            // The stop takes effect within one frame: no stream, no active player, and the ambient
            // audio playing again.
            Play.Frames(1);
            Assert.Equal("", Stream());
            Assert.Equal(ActiveVideoPlayer.None, HisPlayerCentralManager.Instance.ActiveType);
            Assert.True(audio.isPlaying);
        }

        [Fact]
        public void ALooping2DVideoStartsAgainAtItsEnd()
        {
            NormalPlay(clipSeconds: 3f);
            var started = Record(GameEvent.Video2DStarted);
            Play.Click("Video2DPlayButton");
            // With a 3-second clip, 5 seconds shows exactly one restart. The flat player stays
            // active between the two runs.
            Play.Seconds(5f);

            Assert.Equal(2, started.Count);
            Assert.Equal(ActiveVideoPlayer.Flat2D, HisPlayerCentralManager.Instance.ActiveType);
            Assert.Contains("on Stream2D: playing", Stream());
        }

        [Fact]
        public void TheEnvironmentLoopStartsMutedRecoversAndComesBackAfterAUserVideo()
        {
            NormalPlay(environmentLoop: true, clipSeconds: 8f);
            // The environment loop starts on its own at load, with volume 0 and the watch skybox.
            Assert.StartsWith($"stream 0 on Stream360: playing {EnvironmentUrl}", Stream());
            Assert.EndsWith("volume 0", Stream());
            Assert.Equal("Watch360Skybox", RenderSettings.skybox.name);

            var started = Record(GameEvent.Video360Started);
            Play.Seconds(8f);
            // With an 8-second clip, exactly one start is expected within 8 seconds.
            Assert.Single(started);
            Assert.Contains("playing", Stream());

            // A stream stopped under the loop is restarted by the watchdog.
            GameObject.Find("VideoHisPlayer").GetComponent<HISPlayerMultiStreamController>().StopPlayback();
            // The stream was stopped outside the loop's control, and the watchdog restarts it
            // within 7 seconds, raising a second start.
            Play.Seconds(7f);
            Assert.Equal(2, started.Count);
            Assert.Contains("playing", Stream());

            // A 2D video takes over the stream and the normal skybox. Stopping it brings the muted
            // loop and its skybox back.
            Play.Click("Video2DPlayButton");
            Play.Seconds(1f);
            Assert.Contains("on Stream2D: playing", Stream());
            Assert.Equal("NormalSkybox", RenderSettings.skybox.name);
            Play.Click("Video2DStopButton");
            Play.Seconds(1f);
            Assert.StartsWith($"stream 0 on Stream360: playing {EnvironmentUrl}", Stream());
            Assert.EndsWith("volume 0", Stream());
            Assert.Equal("Watch360Skybox", RenderSettings.skybox.name);
        }

        [Fact]
        public void TheEnvironmentLoopComesBackAfterASecondVideoStartedBeforeTheFirstEnded()
        {
            NormalPlay(environmentLoop: true);
            Play.Click("Video2DPlayButton");
            Play.Seconds(1f);
            // The opera video starts while the 2D video is still playing. The single stop
            // afterwards must still bring the loop back.
            Play.Click("OperaVideo1Button");
            Play.Seconds(3f);
            Assert.Contains("act1.mp4", Stream());

            Play.Click("Video2DStopButton");
            Play.Seconds(1f);
            Assert.StartsWith($"stream 0 on Stream360: playing {EnvironmentUrl}", Stream());
            Assert.Equal("Watch360Skybox", RenderSettings.skybox.name);
        }

        [Fact]
        public void ANetworkDropStopsTheLoopWhoseRecoveryFailsUntilTheNetworkIsBack()
        {
            NormalPlay(environmentLoop: true);
            var streams = GameObject.Find("VideoHisPlayer").GetComponent<HISPlayerMultiStreamController>();
            Play.Logs.Clear();
            Engine.InternetReachable = false;
            // While the network is down, the loop is tried once and fails twice. The stream is
            // left in Loading and nothing plays.
            Play.Seconds(8f);

            Assert.Equal("", Stream());
            Assert.Equal(StreamPlaybackState.Loading, streams.GetStreamState(0));
            Assert.Equal(1, Play.Logs.Count(l => l.Message.Contains("PlayUrl: [0] " + EnvironmentUrl)));
            Assert.Equal(2, Play.Logs.Count(l => l.Message.Contains("ErrorNetworkFailed: [0]")));

            Engine.InternetReachable = true;
            // Within 19 seconds after the network returns the loop plays again, and its position
            // moves forward over the next second, showing real playback.
            Play.Seconds(19f);
            Assert.StartsWith($"stream 0 on Stream360: playing {EnvironmentUrl}", Stream());
            long position = streams.GetStreamPosition(0);
            Play.Seconds(1f);
            Assert.True(streams.GetStreamPosition(0) > position);
            Assert.Equal("Watch360Skybox", RenderSettings.skybox.name);
        }

        [Fact]
        public void A2DVideoStoppedByADropEndsByItsStopButtonAndTheLoopAndAmbienceComeBack()
        {
            var scene = NormalPlay(environmentLoop: true);
            var audio = scene.Player.GetComponent<AudioSource>();
            Play.Click("Video2DPlayButton");
            Play.Seconds(1f);
            Engine.InternetReachable = false;
            // The drop ends the 2D stream, but the flat player stays active and the ambient audio
            // stays stopped until the stop button is used.
            Play.Seconds(4f);
            Assert.Equal("", Stream());
            Assert.Equal(ActiveVideoPlayer.Flat2D, HisPlayerCentralManager.Instance.ActiveType);
            Assert.False(audio.isPlaying);

            Play.Click("Video2DStopButton");
            Play.Frames(2);
            Assert.Equal(ActiveVideoPlayer.None, HisPlayerCentralManager.Instance.ActiveType);
            Assert.True(audio.isPlaying);
            Assert.Equal("", Stream());

            Engine.InternetReachable = true;
            // Within 23 seconds after the network returns the loop comes back, and the ambient
            // audio keeps playing alongside the muted loop.
            Play.Seconds(23f);
            Assert.StartsWith($"stream 0 on Stream360: playing {EnvironmentUrl}", Stream());
            Assert.True(audio.isPlaying);
        }

        [Fact]
        public void FadeRequestsTweenTheCanvasAndTheStaticFadesCompleteWhenDone()
        {
            Play.Scene();
            Play.Frames(1);
            var group = GameObject.Find("FadeCanvas").GetComponent<CanvasGroup>();

            // Halfway through a 0.5-second fade in, alpha is between 0.2 and 0.8 and raycasts are
            // blocked. It reaches 1 by 0.55 seconds.
            GameEventManager.Invoke(GameEvent.His360FadeInRequested, new GameEventData(0.5f));
            Play.Seconds(0.25f);
            Assert.InRange(group.alpha, 0.2f, 0.8f);
            Assert.True(group.blocksRaycasts);
            Play.Seconds(0.3f);
            Assert.Equal(1f, group.alpha);
            GameEventManager.Invoke(GameEvent.His360FadeOutRequested, new GameEventData(0.5f));
            Play.Seconds(0.55f);
            Assert.Equal(0f, group.alpha);
            Assert.False(group.blocksRaycasts);

            // The static fades finish only once their duration has passed: not done at 0.2 seconds
            // of a 0.4-second fade, done by 0.45 seconds.
            var fadeIn = FadeCanvasController.FadeInAllAsync(0.4f).GetAwaiter();
            Play.Seconds(0.2f);
            Assert.False(fadeIn.IsCompleted);
            Play.Seconds(0.25f);
            Assert.True(fadeIn.IsCompleted);
            Assert.Equal(1f, group.alpha);
            var fadeOut = FadeCanvasController.FadeOutAllAsync(0.4f).GetAwaiter();
            Play.Seconds(0.45f);
            Assert.True(fadeOut.IsCompleted);
            Assert.Equal(0f, group.alpha);
        }

        [Fact]
        public void AnOperaButtonClosesAndOpensTheCurtainsThenPlaysBothActsBehindTheOverlay()
        {
            var scene = NormalPlay(clipSeconds: 4f);
            var audio = scene.Player.GetComponent<AudioSource>();
            var button = GameObject.Find("OperaVideo1Button").GetComponent<Button>();
            Transform curtain = GameObject.Find("OperaCurtainLeft").transform;

            Play.Click("OperaVideo1Button");
            // The button cannot be pressed while the curtains move. By 0.95 seconds they are
            // closed, with a scale of at least 1.8, and no stream has started.
            Assert.False(button.interactable);
            Play.Seconds(0.95f);
            Assert.True(curtain.localScale.x > 1.8f);
            Assert.Equal("", Stream());
            // By 2.1 seconds the curtains are open at 0.25, the button works again, and act 1
            // plays behind the black overlay.
            Play.Seconds(1.15f);
            Assert.Equal(0.25f, curtain.localScale.x, 2);
            Assert.True(button.interactable);
            Assert.True(Play.Shown("OperaBlackOverlay"));
            Assert.Contains("act1.mp4", Stream());

            Play.Seconds(2.2f);
            Assert.False(Play.Shown("OperaBlackOverlay"));
            // With 4-second clips, act 2 follows act 1 under the overlay. After both acts there is
            // no stream and the ambient audio plays again.
            Play.Seconds(2.5f);
            Assert.Contains("act2.mp4", Stream());
            Assert.True(Play.Shown("OperaBlackOverlay"));
            Assert.False(audio.isPlaying);

            Play.Seconds(5f);
            Assert.Equal("", Stream());
            Assert.True(audio.isPlaying);
        }

        [Fact]
        public void IndicatorsLoopWhileShownAndReturnToTheirStartWhenHidden()
        {
            var scene = NormalPlay(hisPlayer360: true);
            Transform camera = scene.WindowsRig.GetComponentInChildren<Camera>().transform;
            Play360(Url360);
            Play.Seconds(1f);
            Transform hint = GameObject.Find("VideoLoadingHint360").transform;
            // While loading, the hint moves away from its start, and the canvas stays 1.35 to 1.45
            // metres in front of the camera.
            Assert.True(hint.localPosition.x < -0.005f);
            // The loading canvas is kept in front of the view.
            Vector3 toCanvas = GameObject.Find("VideoLoadingCanvas").transform.position - camera.position;
            Assert.InRange(toCanvas.magnitude, 1.35f, 1.45f);
            Assert.True(Vector3.Dot(toCanvas.normalized, camera.forward) > 0.9f);
            Play.Seconds(0.5f);
            Assert.False(Play.Shown("VideoLoadingPanel"));
            // Once loading is hidden, the hint has gone back exactly to the origin.
            Assert.Equal(Vector3.zero, hint.localPosition);

            GameEventManager.Invoke(GameEvent.StopVideo360);
            Play.Seconds(1f);
            Play.Click("OperaVideo1Button");
            Play.Seconds(2.5f);
            Transform mark = GameObject.Find("OperaLoadingMark").transform;
            // The opera loading mark moves in the same way and also ends back at the origin when
            // hidden.
            Assert.True(mark.localPosition.y > 0.01f);
            Play.Seconds(2f);
            Assert.False(Play.Shown("OperaLoadingMark"));
            Assert.Equal(Vector3.zero, mark.localPosition);
        }
    }
}
