/*
 * Drives the VR room's gallery, map, photo wall and YouTube player objects through simulated
 * clicks, events and elapsed time, then checks which pages are shown, which state the player is in
 * and which URL reached the player. Each test starts from a freshly loaded scene via Play, and all
 * but the last start already in normal play. The tests reach the scene only through Play helpers,
 * GameObject.Find lookups and GameEventManager events. The helper Played joins the two checks of a
 * 360 playback: the player must be in its 360 video state, and the URL it holds is returned for
 * comparison with one of the three constants.
 */
using System.Linq;
using ELSALIA.GallerySystem;
using HISPlayerAPI;
using LightShaft.Scripts;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    public class VrRoomTests
    {
        /// <summary>
        /// The three video addresses the scene's buttons are expected to send; which one a button
        /// sends is what most assertions compare.
        /// </summary>
        private const string Square = "https://www.youtube.com/watch?v=ElsaliaSq36";
        private const string Harbour = "https://www.youtube.com/watch?v=ElsaliaHb36";
        private const string Parade = "https://www.youtube.com/watch?v=ElsaliaPara";

        /// <summary>The Nth (from 0) button of that name, hidden ones included.</summary>
        private static Button ButtonIn(string root, string name, int nth = 0)
        {
            // Including inactive children lets a test reach buttons on hidden pages; with nth 1
            // the second match in hierarchy order is taken, and ElementAt throws if fewer than nth
            // + 1 buttons match.
            return GameObject.Find(root).GetComponentsInChildren<Button>(true).Where(b => b.name == name).ElementAt(nth);
        }

        /// <summary>
        /// Fails the test unless the player is in its 360 video state, then returns the URL it was
        /// given, so callers compare the result with Square, Harbour or Parade.
        /// </summary>
        private static string Played(Example.MainScene scene)
        {
            Assert.IsType<Player360VideoState>(scene.Player.CurrentState);
            return scene.Player.youtubePlayer.youtubeUrl;
        }

        [Fact]
        public void RoomGalleryOpensThumbnailsThenTheGalleryAndPlaysA360VideoUntilTheExitButton()
        {
            var scene = Play.SceneInNormalPlay();
            // Opening the videos booth hides the selection, shows the thumbnail and keeps the
            // pause button visible.
            Play.Click("RoomVideosButton");
            Assert.False(Play.Shown("RoomGallerySelection"));
            Assert.True(Play.Shown("RoomVideosThumbnail"));
            Assert.False(Play.Shown("RoomPhotosPage"));
            Assert.True(Play.Shown("RoomPauseButton"));

            // Opening the gallery also hides the pause holder. Before any play button is pressed
            // the title reads Harbour while the player already holds the Square URL, so the title
            // and the preloaded URL are checked separately.
            Play.Click("RoomVideosThumbnailButton");
            Assert.True(Play.Shown("RoomVideosGallery"));
            Assert.False(Play.Shown("RoomVideosThumbnail"));
            Assert.False(Play.Shown("RoomPauseHolder"));
            Assert.Equal("Harbour in 360°", Play.TextOf("RoomVideoTitle"));
            Assert.Equal(Square, scene.Player.youtubePlayer.youtubeUrl);

            Play.Frames(1);
            // The first play button (index 0) sends Harbour, matching the title shown.
            ButtonIn("RoomVideosGallery", "RoomVideoPlayButton", 0).onClick.Invoke();
            Assert.Equal(Harbour, Played(scene));
            // The exit button both returns the player to normal state and resets the booth to its
            // selection page with the pause button back.
            Play.Click("RoomVideoExitButton");
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.True(Play.Shown("RoomGallerySelection"));
            Assert.False(Play.Shown("RoomVideosPage"));
            Assert.True(Play.Shown("RoomPauseButton"));
        }

        [Fact]
        public void RoomGalleryPausesIgnoresAnotherPagesThumbnailAndReturnsOnStopVideo360()
        {
            var scene = Play.SceneInNormalPlay();
            Play.Click("RoomVideosButton");
            // Pausing from inside the booth switches to the window pause state; resume is clicked
            // before the booth is used again.
            Play.Click("RoomPauseButton");
            Assert.IsType<WindowPauseState>(scene.Player.CurrentState);
            Play.Click("ResumeButton");

            // A photos thumbnail button is invoked while the videos page is open and must change
            // nothing: photos stay hidden and the videos thumbnail stays shown.
            ButtonIn("RoomGalleryCanvas", "RoomPhotosThumbnailButton").onClick.Invoke();
            Assert.False(Play.Shown("RoomPhotosPage"));
            Assert.True(Play.Shown("RoomVideosThumbnail"));
            Play.Click("RoomVideosThumbnailButton");
            Assert.True(Play.Shown("RoomVideosGallery"));

            Play.Frames(1);
            // The second play button (index 1) sends Square, unlike index 0, which sends Harbour.
            ButtonIn("RoomVideosGallery", "RoomVideoPlayButton", 1).onClick.Invoke();
            Assert.Equal(Square, Played(scene));
            // Raising StopVideo360 directly has the same effect as the exit button: normal state
            // and the selection page.
            GameEventManager.Invoke(GameEvent.StopVideo360);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.True(Play.Shown("RoomGallerySelection"));
        }

        [Fact]
        public void MapButtonPreviewsItsVideoAndPlaysItAs360OrAs2D()
        {
            var scene = Play.SceneInNormalPlay();
            string played2D = null;
            // Captures the URL carried as the first event argument when a 2D playback is
            // requested.
            GameEventManager.AddListener(GameEvent.PlayVideo2D, d => played2D = d.Get<string>(0));
            var spot = GameObject.Find("RoomMapHarbour360Button").GetComponent<Image>();
            // Clicking a map spot fills the preview title, greys that spot's image and hides the
            // spot layer.
            Play.Click("RoomMapHarbour360Button");
            Assert.Equal("Harbour in 360°", Play.TextOf("RoomMapPreviewTitle"));
            Assert.Equal(Color.grey, spot.color);
            Assert.False(Play.Shown("RoomMapSpots"));

            // A 360 spot plays through the scene player itself; exiting returns to normal state
            // with the preview still open, and closing the preview brings the spots back.
            Play.Click("RoomMapPlayButton");
            Assert.Equal(Harbour, Played(scene));
            Assert.True(Play.Shown("RoomMapVideoPlay"));
            Play.Click("RoomMapExitButton");
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.True(Play.Shown("RoomMapPreviewPicture"));
            Play.Click("RoomMapCloseButton");
            Assert.True(Play.Shown("RoomMapSpots"));

            // The parade spot instead raises PlayVideo2D with its URL and shows a loader in place
            // of the preview picture.
            Play.Click("RoomMapParadeButton");
            Play.Click("RoomMapPlayButton");
            Assert.Equal(Parade, played2D);
            Assert.True(Play.Shown("RoomMapLoading"));
            Assert.False(Play.Shown("RoomMapPreviewPicture"));
            // With a 2-second clip, after 1 second the loader is gone and the screen shown; after
            // 2 more seconds (3 in all, past the clip's end) the screen hides and the preview
            // picture returns.
            HISPlayerManager.ClipSeconds = 2f;
            Play.Seconds(1f);
            Assert.False(Play.Shown("RoomMapLoading"));
            Assert.True(Play.Shown("RoomMapScreen"));
            Play.Seconds(2f);
            Assert.False(Play.Shown("RoomMapScreen"));
            Assert.True(Play.Shown("RoomMapPreviewPicture"));
        }

        [Fact]
        public void MapA2DFailureHidesLoaderAndScreenUntilStopAndTheTitleFollowsTheLanguage()
        {
            Play.SceneInNormalPlay();
            Play.Click("RoomMapParadeButton");
            Play.Click("RoomMapPlayButton");
            // A failure event hides both the loader and the screen, leaving the stop button as the
            // way back to the preview.
            GameEventManager.Invoke(GameEvent.Video2DFailed);
            Assert.False(Play.Shown("RoomMapLoading"));
            Assert.False(Play.Shown("RoomMapScreen"));
            Play.Click("RoomMapStop2DButton");
            Assert.True(Play.Shown("RoomMapPreviewPicture"));
            Assert.False(Play.Shown("RoomMapStop2DButton"));

            // Switching the language and raising LanguageSelected re-titles the open preview in
            // Chinese.
            I2.Loc.LocalizationManager.CurrentLanguage = "Chinese";
            GameEventManager.Invoke(GameEvent.LanguageSelected);
            Assert.Equal("遊行", Play.TextOf("RoomMapPreviewTitle"));

            // Passing null as the clicked button clears the title to an empty string, and the play
            // button then does nothing: the preview stays and no loader appears.
            GameObject.Find("RoomMap").GetComponent<VrRoom_MapGalleryController>().OnMapButtonClick(null);
            Assert.Equal("", Play.TextOf("RoomMapPreviewTitle"));
            Play.Click("RoomMapPlayButton");
            Assert.True(Play.Shown("RoomMapPreviewPicture"));
            Assert.False(Play.Shown("RoomMapLoading"));
        }

        [Fact]
        public void UsingOneRoomBoothStopsAndResetsTheOther()
        {
            var scene = Play.SceneInNormalPlay();
            Play.Click("RoomVideosButton");
            Play.Click("RoomVideosThumbnailButton");
            Play.Frames(1);
            ButtonIn("RoomVideosGallery", "RoomVideoPlayButton").onClick.Invoke();
            // Clicking a map spot while a gallery video plays stops the 360 playback and resets
            // the gallery booth to its selection page.
            Play.Click("RoomMapParadeButton");
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            Assert.True(Play.Shown("RoomGallerySelection"));
            Assert.False(Play.Shown("RoomVideosPage"));

            bool stopped2D = false;
            GameEventManager.AddListener(GameEvent.StopVideo2D, _ => stopped2D = true);
            // Likewise a running 2D map video is stopped through StopVideo2D when the photos booth
            // is opened, and the map falls back to its spots with the preview hidden.
            Play.Click("RoomMapPlayButton");
            Play.Click("RoomPhotosButton");
            Assert.True(stopped2D);
            Assert.True(Play.Shown("RoomMapSpots"));
            Assert.False(Play.Shown("RoomMapPreview"));
            Assert.True(Play.Shown("RoomPhotosThumbnail"));
        }

        [Fact]
        public void Wall360PagesWrapShowingOneAtATimeAndItsVideoIsPreloadedAndPlayed()
        {
            var scene = Play.SceneInNormalPlay();
            var video = GameObject.Find("Wall360VideoPage").GetComponent<CanvasGroup>();
            var photo = GameObject.Find("Wall360PhotoPage").GetComponent<CanvasGroup>();
            // Page visibility is read from canvas group alpha: (1, 0) means the video page is
            // showing, and the Harbour URL is already loaded before any click.
            Assert.Equal((1f, 0f), (video.alpha, photo.alpha));
            Assert.Equal(Harbour, scene.Player.youtubePlayer.youtubeUrl);

            // With two pages, next and previous both wrap: next goes to photo, next again back to
            // video, previous from video to photo; the hidden video page also stops taking input.
            Play.Click("Wall360NextButton");
            Assert.Equal((0f, 1f), (video.alpha, photo.alpha));
            Assert.False(video.interactable);
            Play.Click("Wall360NextButton");
            Assert.Equal((1f, 0f), (video.alpha, photo.alpha));
            Play.Click("Wall360PreviousButton");
            Assert.Equal((0f, 1f), (video.alpha, photo.alpha));
            // The second previous returns to the video page, whose play button plays the preloaded
            // Harbour URL.
            Play.Click("Wall360PreviousButton");
            Play.Click("Wall360PlayButton");
            Assert.Equal(Harbour, Played(scene));
        }

        [Fact]
        public void YoutubePlayerObjectPlaysA2DUrlOnItsPlayerAndSendsA360UrlOut()
        {
            var scene = Play.SceneInNormalPlay();
            // One-second clips make the timing checkable: at 0.6 seconds the video has started but
            // not finished, and by 1.6 seconds it has finished.
            YoutubePlayer.ClipSeconds = 1f;
            var player = GameObject.Find("YoutubeVR2DPlayer").GetComponent<YoutubePlayer>();
            // The 2D player carries the parade id and renders on the near plane of the platform's
            // active camera.
            Assert.Contains("id=ElsaliaPara", player.videoUrl);
            Assert.Equal(VideoRenderMode.CameraNearPlane, player.videoPlayer.renderMode);
            Assert.Same(scene.Platform.ActiveCamera, player.videoPlayer.targetCamera);
            bool started = false, finished = false;
            player.events.OnVideoStarted.AddListener(() => started = true);
            GameObject.Find("YoutubeVR2D").GetComponent<YoutubeVRController>().AddVideoFinishedListener(() => finished = true);

            Play.Click("YoutubeVR2DPlayButton");
            Play.Seconds(0.6f);
            Assert.True(started);
            Assert.False(finished);
            Play.Seconds(1f);
            Assert.True(finished);
            Assert.IsType<NormalState>(scene.Player.CurrentState);

            // The 360 object's play button doesn't play on its own player; the Square URL ends up
            // on the scene player in its 360 state.
            Play.Click("YoutubeVR360PlayButton");
            Assert.Equal(Square, Played(scene));
        }

        [Fact]
        public void YoutubePlayerObjectAutoplaysOnStartAndPausesOr360Stops()
        {
            Play.Scene();
            YoutubePlayer.ClipSeconds = 1f;
            var controller = GameObject.Find("YoutubeVR2D").GetComponent<YoutubeVRController>();
            bool started = false, finished = false;
            // autoPlay is set right after loading, so the video starts without a click and has
            // started by 0.6 seconds.
            controller.autoPlay = true;
            controller.GetComponentInChildren<YoutubePlayer>().events.OnVideoStarted.AddListener(() => started = true);
            controller.AddVideoFinishedListener(() => finished = true);
            Play.Seconds(0.6f);
            Assert.True(started);
            // Pausing at 0.6 seconds keeps a 1-second clip from finishing even after another full
            // second.
            controller.Pause();
            Play.Seconds(1f);
            Assert.False(finished);

            string stopped = null;
            GameEventManager.AddListener(GameEvent.StopVideo360, d => stopped = d.Get<string>(0));
            // Pausing the 360 object raises StopVideo360 with its Square URL as the first
            // argument.
            GameObject.Find("YoutubeVR360").GetComponent<YoutubeVRController>().Pause();
            Assert.Equal(Square, stopped);
        }
    }
}
