/*
 * Gallery tests walk the Windows rig into booths and click through their views: the cover, the
 * sub-topic cards, paged thumbnail grids and single media items. They also cover a separate
 * display canvas that pages through media and controls inline video. Helpers find booths and UI by
 * scene object name. Only thumbnails whose parent is not scaled to zero count as the visible page.
 * Other tests call the photo assets and booth data getters directly to check loading through
 * Addressables, lookups and the logged messages for bad keys and indices. State is shared through
 * GalleryManager.Instance, whose CurrentBooth follows the rig's position.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using ELSALIA.GallerySystem;
using LightShaft.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class GalleryTests
    {
        private static BoothController Booth(string name) => GameObject.Find(name).GetComponent<BoothController>();

        private static void GoTo(MainScene scene, string name)
        {
            // Placing the rig on a named object's position and running a frame is how booth entry
            // and exit are triggered.
            scene.WindowsRig.transform.position = GameObject.Find(name).transform.position;
            Play.Frames(1);
        }

        private static string SpriteOf(string name) => GameObject.Find(name).GetComponent<Image>().sprite.name;

        /// <summary>The thumbnails of the page shown in the named grid (the others are scaled to zero).</summary>
        private static PhotoThumbnailUI[] Thumbnails(string grid)
        {
            // Hidden pages stay active with their parent scaled to zero, so inactive-object
            // filtering alone would still return them. The scale check keeps only the page on
            // screen.
            return GameObject.Find(grid).GetComponentsInChildren<PhotoThumbnailUI>(false)
                .Where(t => t.transform.parent.localScale != Vector3.zero).ToArray();
        }

        private static string[] Titles(string grid) => Thumbnails(grid).Select(t => t.titleText.text).ToArray();

        private static MainScene InBooth(string booth)
        {
            MainScene scene = Play.SceneInNormalPlay();
            GoTo(scene, booth);
            return scene;
        }

        [Fact]
        public void EnteringABoothShowsItsViewByModeAndLeavingOrEnteringAnotherReturnsToTheCover()
        {
            // GalleryBooth opens straight to its sub-topic cards instead of its cover.
            var scene = InBooth("GalleryBooth");
            Assert.Same(Booth("GalleryBooth"), GalleryManager.Instance.CurrentBooth);
            Assert.True(Play.Shown("GallerySubTopicCard1"));
            Assert.False(Play.Shown("GalleryCover"));
            Play.Click("GallerySubTopicCard2");
            // After opening sub-topic 2, the second thumbnail is a 2D video, so the inline video
            // view must show.
            Thumbnails("GalleryGrid")[1].selectButton.onClick.Invoke();
            Assert.True(Play.Shown("GalleryVideo"));

            // Entering a second booth must reset the first to its cover, closing the video and
            // grid. Gallery2Booth meanwhile shows its own grid with the first four titles and "Old
            // Streets" as its media title.
            GoTo(scene, "Gallery2Booth");
            Assert.Same(Booth("Gallery2Booth"), GalleryManager.Instance.CurrentBooth);
            Assert.True(Play.Shown("GalleryCover"));
            Assert.False(Play.Shown("GalleryVideo"));
            Assert.False(Play.Shown("GallerySubTopicGrid"));
            Assert.Equal(new[] { "Morning Market", "Temple Square", "Railway Station", "Harbour" }, Titles("Gallery2Grid"));
            Assert.Equal("Old Streets", Play.TextOf("Gallery2MediaTitle"));

            // Moving onto the PlatformManager position leaves all booths, so CurrentBooth becomes
            // null and Gallery2Booth falls back to its cover sprite with the grid hidden.
            GoTo(scene, "PlatformManager");
            Assert.Null(GalleryManager.Instance.CurrentBooth);
            Assert.Equal("Cinema", SpriteOf("Gallery2Cover"));
            Assert.False(Play.Shown("Gallery2Grid"));
        }

        [Fact]
        public void KeepBoothThumbnailKeepsTheCoverOnEnter()
        {
            var scene = Play.Scene();
            // The mode is switched before entry and two frames are run so the booth applies it.
            // KeepBoothThumbnail then keeps the cover visible on entry instead of opening the
            // grid.
            Booth("Gallery2Booth").Set("navigationMode", GalleryNavigationMode.KeepBoothThumbnail);
            Play.Frames(2);
            GoTo(scene, "Gallery2Booth");

            Assert.Same(Booth("Gallery2Booth"), GalleryManager.Instance.CurrentBooth);
            Assert.True(Play.Shown("Gallery2Cover"));
            Assert.False(Play.Shown("Gallery2Grid"));
        }

        [Fact]
        public void SubTopicCardOpensItsPagesWhichWrapAndReturnStepsBackToTheCover()
        {
            InBooth("GalleryBooth");
            Play.Click("GallerySubTopicCard1");
            Assert.Equal("Old Streets", Play.TextOf("GalleryMediaTitle"));
            // Sub-topic 1 holds five items: the first page shows four, and the next page holds
            // only Stone Bridge.
            Assert.Equal(new[] { "Morning Market", "Temple Square", "Railway Station", "Harbour" }, Titles("GalleryGrid"));
            Assert.Equal("Gallery/Photos/Market", Thumbnails("GalleryGrid")[0].thumbnailImage.sprite.name);

            Play.Click("GalleryNextPageButton");
            Assert.Equal(new[] { "Stone Bridge" }, Titles("GalleryGrid"));
            // Going next from the last page wraps to the first page, and going previous wraps back
            // to the Stone Bridge page.
            Play.Click("GalleryNextPageButton");
            Assert.Equal("Morning Market", Titles("GalleryGrid")[0]);
            Play.Click("GalleryPreviousPageButton");
            Thumbnails("GalleryGrid")[0].selectButton.onClick.Invoke();
            Assert.Equal("Stone Bridge", Play.TextOf("GalleryMediaTitle"));

            // The return button steps back one level at a time: from the item to its page, then to
            // the cards, then to the cover. On the cover the return button is hidden.
            Play.Click("GalleryReturnButton");
            Assert.Equal(new[] { "Stone Bridge" }, Titles("GalleryGrid"));
            Play.Click("GalleryReturnButton");
            Play.Click("GallerySubTopicCard2");
            Assert.Equal(new[] { "Old Cinema", "Parade", "Square in 360°" }, Titles("GalleryGrid"));
            // Films has three items, which fit on one page, so the page buttons are hidden.
            Assert.False(Play.Shown("GalleryPageButtons"));
            Play.Click("GalleryReturnButton");
            Assert.True(Play.Shown("GallerySubTopicCard1"));
            Play.Click("GalleryReturnButton");
            Assert.True(Play.Shown("GalleryCover"));
            Assert.False(Play.Shown("GalleryReturnButton"));
        }

        [Fact]
        public void ASubTopicFollowedByAnEmptyOneKeepsItsPagesAndPhotoButtons()
        {
            var scene = Play.Scene();
            // An empty sub-topic is inserted at index 1 and five frames are run before entering,
            // so the booth builds its view with the empty entry in place.
            Booth("GalleryBooth").BoothData.SubTopics.Insert(1, new SubTopicSO { name = "Empty", subTopicID = "Empty" }
                .Set("mediaItems", new List<MediaItemBaseSO>()));
            Play.Frames(5);
            GoTo(scene, "GalleryBooth");
            Play.Click("GallerySubTopicCard1");

            Play.Click("GalleryNextPageButton");
            // The following empty sub-topic must not break page wrapping or the photo buttons of
            // sub-topic 1, whose titles here are expected in Chinese.
            Assert.Equal(new[] { "石橋" }, Titles("GalleryGrid"));
            Play.Click("GalleryNextPageButton");
            Assert.Equal("早市", Titles("GalleryGrid")[0]);
            Thumbnails("GalleryGrid")[0].selectButton.onClick.Invoke();
            Assert.True(Play.Shown("GalleryNextPhotoButton"));
        }

        [Fact]
        public void OpenedItemsShowAPhotoPlayA2DVideoInlineAndLaunchA360AcrossAllMediaWrapping()
        {
            var scene = InBooth("GalleryBooth");
            YouTubeVideoSO launched = null;
            // The listener captures the 360 video asset passed as element 1 of the PlayVideo360
            // event data.
            GameEventManager.AddListener(GameEvent.PlayVideo360, d => launched = d.Get<YouTubeVideoSO>(1));
            Play.Click("GallerySubTopicCard2");
            Thumbnails("GalleryGrid")[0].selectButton.onClick.Invoke();
            Assert.Equal("Cinema", SpriteOf("GalleryPhoto"));
            Assert.Equal("Old Cinema", Play.TextOf("GalleryMediaTitle"));
            Assert.Equal("Posters at the cinema door.", Play.TextOf("GalleryMediaDescription"));

            // Photo next moves from the photo to the 2D video, which plays inline in place of the
            // photo.
            Play.Click("GalleryNextPhotoButton");
            Assert.True(Play.Shown("GalleryVideo"));
            Assert.False(Play.Shown("GalleryPhoto"));
            Play.Seconds(0.6f);
            Assert.True(Play.Logged("[YoutubeSimplified] Video started: https://rr1---sn-standin.googlevideo.com/videoplayback?id=ElsaliaPara"));

            Play.Click("GalleryNextPhotoButton");
            Assert.Equal("Square360", SpriteOf("GalleryPhoto"));
            Assert.False(Play.Shown("GalleryVideo"));
            Assert.Contains("id=ElsaliaSq36", scene.Player.youtubePlayer.videoUrl);
            // The 360 item shows its thumbnail inline and launches only through the Open 360
            // button, which moves the player into Player360VideoState.
            Play.Click("GalleryOpen360Button");
            Assert.IsType<Player360VideoState>(scene.Player.CurrentState);
            Assert.Equal("Square360", launched.name);
            Assert.Equal("https://www.youtube.com/watch?v=ElsaliaSq36", scene.Player.youtubePlayer.youtubeUrl);
            Play.Seconds(0.6f);
            Assert.True(Play.Logged("[YoutubePlayer] Video started"));

            // Interact ends the 360 state and returns the player to NormalState.
            scene.WindowsInput.QueueButton("Interact");
            Play.Frames(2);
            Assert.IsType<NormalState>(scene.Player.CurrentState);
            // Next from the last item of Films wraps across sub-topics to the first item of the
            // first sub-topic, and previous returns, so photo stepping spans all of the booth's
            // media.
            Play.Click("GalleryNextPhotoButton");
            Assert.Equal("Morning Market", Play.TextOf("GalleryMediaTitle"));
            Play.Click("GalleryPreviousPhotoButton");
            Assert.Equal("Square in 360°", Play.TextOf("GalleryMediaTitle"));
        }

        [Fact]
        public void SwitchingLanguageInThePauseMenuRereadsTheBoothTexts()
        {
            var scene = InBooth("GalleryBooth");
            Play.Click("GallerySubTopicCard1");
            Thumbnails("GalleryGrid")[0].selectButton.onClick.Invoke();
            // Esc opens the pause menu, and the language is switched there before resuming.
            scene.WindowsInput.QueueButton("Esc");
            Play.Frames(1);
            Play.Click("PauseChineseButton");
            Play.Click("ResumeButton");

            // After the language switch both booths' titles, the open item's title and
            // description, the grid titles and the card labels read the Chinese texts, so every
            // level is re-read and not just the visible item.
            Assert.Equal("城市記憶", Play.TextOf("GalleryBoothTitle"));
            Assert.Equal("早市", Play.TextOf("GalleryMediaTitle"));
            Assert.Equal("清晨的菜市場。", Play.TextOf("GalleryMediaDescription"));
            Assert.Equal("城市影像", Play.TextOf("Gallery2BoothTitle"));
            Play.Click("GalleryReturnButton");
            Assert.Equal("老街", Play.TextOf("GalleryMediaTitle"));
            Assert.Equal("早市", Titles("GalleryGrid")[0]);
            Play.Click("GalleryReturnButton");
            Assert.Equal("影像", GameObject.Find("GallerySubTopicCard2").GetComponentInChildren<Text>().text);
        }

        [Fact]
        public void PhotosLoadAndUnloadThroughAddressablesAndAnUnknownKeyLogsTheError()
        {
            Play.Scene();
            var market = (PhotoSO)Booth("GalleryBooth").BoothData.SubTopics[0].MediaItems[0];
            // Load is asynchronous, so IsLoaded is still false straight after the call and the
            // texture appears a frame later.
            market.Load();
            Assert.False(market.IsLoaded);
            Play.Frames(1);
            Assert.Equal("Gallery/Photos/Market", market.GetLoadedTexture().name);
            // A second Load while loaded only logs, and Unload clears the texture.
            market.Load();
            Assert.True(Play.Logged("[PhotoSO] Market is already loaded"));
            market.Unload();
            Assert.Null(market.GetLoadedTexture());

            // An asset with a key that does not resolve logs the key. A thumbnail bound to it logs
            // its own failure and keeps a null sprite.
            var missing = new PhotoSO { name = "Missing" }.Set("addressableKey", "Gallery/Photos/Missing");
            missing.Load();
            var thumbnail = new GameObject("Thumbnail").AddComponent<PhotoThumbnailUI>();
            thumbnail.thumbnailImage = thumbnail.gameObject.AddComponent<Image>();
            thumbnail.Initialize(missing);
            Play.Frames(1);
            Assert.False(missing.IsLoaded);
            Assert.True(Play.Logged("[PhotoSO] Missing failed to load! Key: Gallery/Photos/Missing"));
            Assert.True(Play.Logged("[PhotoThumbnailUI] Failed to load photo!"));
            Assert.Null(thumbnail.thumbnailImage.sprite);

            // An asset with no key logs that it cannot load instead of requesting anything.
            new PhotoSO { name = "NoKey" }.Load();
            Assert.True(Play.Logged("[PhotoSO] NoKey addressableKey is empty, cannot load!"));
        }

        [Fact]
        public void BoothAndSubTopicGettersCountFindAndWarnOutOfRange()
        {
            Play.Scene();
            BoothSO booth = Booth("GalleryBooth").BoothData;
            SubTopicSO films = booth.GetSubTopicByID("Films");

            // The booth holds 2 sub-topics with 8 media items in all, five in the first and three
            // in Films.
            Assert.Equal(2, booth.GetSubTopicCount());
            Assert.Equal(8, booth.GetTotalMediaCount());
            Assert.Same(booth.SubTopics[1], films);
            Assert.Equal("Square360", films.GetMediaItemsByType(MediaType.Video360).Single().name);
            Assert.Equal("Cinema", films.GetRepresentativeThumbnail().name);
            // Out-of-range getters return null and log the asset name with the bad index instead
            // of throwing.
            Assert.Null(booth.GetSubTopic(2));
            Assert.True(Play.Logged("[BoothSO] CityMemories index 2 is out of range!"));
            Assert.Null(films.GetMediaItem(3));
            Assert.True(Play.Logged("[SubTopicSO] Films index 3 is out of range!"));
            // A booth with no title data falls back to its booth ID as the title.
            Assert.Equal("NoTitle", new BoothSO().Set("boothID", "NoTitle").GetBoothLocalizedTitle());
        }

        [Fact]
        public void MediaDisplayShowsGridAndSingleMediaStepsInsideTheSubTopicAndControlsTheVideo()
        {
            Play.Scene();
            Play.Frames(1);
            // Setting the clip length to 2 seconds lets the test time a whole playback.
            YoutubePlayer.ClipSeconds = 2f;
            var display = GameObject.Find("GalleryDisplayCanvas").GetComponent<MediaDisplayController>();
            var video = GameObject.Find("GalleryDisplayCanvas").GetComponentInChildren<YoutubeSimplifiedRequest>(true);

            Play.Click("GalleryDisplayBoothButton");
            Assert.Equal(DisplayMode.Grid, display.CurrentMode);
            Assert.True(Play.Shown("GalleryDisplayGrid"));

            // A sub-topic button opens single media mode. Market's texture has not loaded yet, so
            // its first display logs a null texture.
            Play.Click("GalleryDisplayStreetsButton");
            Assert.Equal(DisplayMode.SingleMedia, display.CurrentMode);
            Assert.True(Play.Logged("[MediaDisplayController] Photo Market texture is null!"));
            // Going next, running a frame and going back shows Market again, now with its loaded
            // sprite.
            Play.Click("GalleryDisplayNextButton");
            Play.Frames(1);
            Play.Click("GalleryDisplayPreviousButton");
            Assert.Equal("Gallery/Photos/Market", SpriteOf("GalleryDisplayPhoto"));
            // Previous from the first item wraps to Bridge, the last item of the same sub-topic.
            // The third-item button then jumps directly to Station.
            Play.Click("GalleryDisplayPreviousButton");
            Assert.Equal("Bridge", display.CurrentMediaItem.name);
            Play.Click("GalleryDisplayThirdButton");
            Assert.Equal("Station", display.CurrentMediaItem.name);

            Play.Click("GalleryDisplayFilmsButton");
            Play.Click("GalleryDisplayNextButton");
            Assert.True(Play.Shown("GalleryDisplayVideo"));
            Assert.False(Play.Shown("GalleryDisplayPhoto"));
            // Parade plays inline as a flat video from its watch URL.
            Assert.Equal("https://www.youtube.com/watch?v=ElsaliaPara", video.youtubeUrl);
            Assert.False(video.is360);
            Play.Seconds(0.6f);
            Play.Click("GalleryDisplayPauseButton");
            // The clip plays 0.6 seconds before the pause. Three paused seconds must not finish
            // it, but 2.1 more seconds after resume bring the played time to 2.7, past the
            // 2-second clip.
            Play.Seconds(3f);
            Assert.False(Play.Logged("[YoutubeSimplifiedRequest] Video finished"));
            Play.Click("GalleryDisplayResumeButton");
            Play.Seconds(2.1f);
            Assert.True(Play.Logged("[YoutubeSimplifiedRequest] Video finished"));
            // Stop hides the inline video.
            Play.Click("GalleryDisplayStopButton");
            Assert.False(Play.Shown("GalleryDisplayVideo"));

            // The next item is the 360 video, flagged is360. Going next again wraps back to Cinema
            // within Films with no video shown.
            Play.Click("GalleryDisplayNextButton");
            Assert.True(video.is360);
            Play.Click("GalleryDisplayNextButton");
            Assert.Equal("Cinema", display.CurrentMediaItem.name);
            Assert.False(Play.Shown("GalleryDisplayVideo"));
        }

        [Fact]
        public void BoothGuardsLogBadDataAndIndicesWithoutChangingTheView()
        {
            Play.Scene();
            // With its data removed, Gallery2Booth logs the problem and GalleryManager counts only
            // the one remaining booth.
            Booth("Gallery2Booth").Set("boothData", null);
            Play.Frames(3);
            Assert.True(Play.Logged("[BoothController] Gallery2Booth has no BoothSO assigned!"));
            Assert.Equal(1, GalleryManager.Instance.GetBoothCount());

            BoothController booth = Booth("GalleryBooth");
            // The sub-topic index is past the two sub-topics and the photo index is past items
            // 0..7. Each bad call only logs the range, and the booth stays on its cover.
            booth.EnterSubTopic(2);
            booth.ShowGalleryPage(3);
            booth.ShowSingleMediaItem(8);
            Assert.True(Play.Logged("[BoothController] GalleryBooth invalid SubTopic index: 2"));
            Assert.True(Play.Logged("[BoothController] GalleryBooth invalid page index 3 (0..2)"));
            Assert.True(Play.Logged("[BoothController] GalleryBooth photoIndex 8 out of range (0..7)"));
            Assert.True(Play.Shown("GalleryCover"));
        }
    }
}
