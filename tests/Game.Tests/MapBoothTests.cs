/*
 * Checks the map booths' UI: page buttons, pop-up galleries, preview panels, scroll lists, the
 * mini gallery, video cards and 360 video. Most tests reach normal play first, then click named
 * buttons through Play.Click, which fails the test on an inactive or non-interactable button. They
 * check which objects are shown, scroll positions and the events raised. Raised subscribes a list
 * to a GameEvent so later raises can be counted and their URL and asset payloads compared.
 * Scrolled reads a ScrollRect's normalized position, and Card finds a gallery's first card of a
 * given type.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using ELSALIA.GallerySystem;
using HISPlayerAPI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MapBoothTests
    {
        private static float Scrolled(string view, bool vertical = false)
        {
            ScrollRect scroll = GameObject.Find(view).GetComponent<ScrollRect>();
            // Normalized positions run from 0 to 1. On the vertical axis, 1 is the top, which is
            // why a list reset to its first item reads 1.
            return vertical ? scroll.verticalNormalizedPosition : scroll.horizontalNormalizedPosition;
        }

        /// <summary>The payloads of the event raised from now on (URL, asset), or an empty one for a bare event.</summary>
        private static List<object[]> Raised(GameEvent gameEvent)
        {
            var raised = new List<object[]>();
            // A null payload marks a bare event; otherwise slot 0 is read as the URL string and
            // slot 1 as the YouTubeVideoSO. The list only records raises made after this call, so
            // it must be created before the action under test.
            GameEventManager.AddListener(gameEvent, d => raised.Add(d == null
                ? new object[0]
                : new[] { (object)d.Get<string>(0), d.Get<YouTubeVideoSO>(1) }));
            return raised;
        }

        private static T Card<T>(string gallery) where T : Component =>
            GameObject.Find(gallery + "Content").GetComponentInChildren<T>();

        [Fact]
        public void PageButtonsSwitchPagesAndAnOpenButtonShowsOnlyItsPopUp()
        {
            Play.SceneInNormalPlay();
            // Gallery 1's pop-up stays open across the page change. On the last page the next-page
            // button hides.
            Play.Click("MapBooth2Gallery1OpenButton");
            Play.Click("MapBooth2NextPageButton");
            Assert.True(Play.Shown("MapBooth2Page2"));
            Assert.False(Play.Shown("MapBooth2Page1"));
            Assert.False(Play.Shown("MapBooth2NextPageButton"));
            Assert.True(Play.Shown("MapBooth2Gallery1Root"));

            // Opening a second gallery hides the first, so only one pop-up root is active per
            // booth.
            Play.Click("MapBooth2Gallery2OpenButton");
            Assert.True(Play.Shown("MapBooth2Gallery2Root"));
            Assert.False(Play.Shown("MapBooth2Gallery1Root"));
            Play.Click("MapBooth2PreviousPageButton");
            Assert.True(Play.Shown("MapBooth2Page1"));
            Assert.False(Play.Shown("MapBooth2PreviousPageButton"));

            // Booth 5 checks the same one-pop-up rule with the galleries opened in the other
            // order.
            Play.Click("MapBooth5Gallery2OpenButton");
            Play.Click("MapBooth5Gallery1OpenButton");
            Assert.True(Play.Shown("MapBooth5Gallery1Root"));
            Assert.False(Play.Shown("MapBooth5Gallery2Root"));
        }

        [Fact]
        public void Booth1ShowsOnePreviewAtATimeAndAnyCloseButtonHidesThemAll()
        {
            Play.SceneInNormalPlay();
            Play.Click("MapBooth1Timeline1Button");
            // A second timeline preview replaces the first rather than stacking on it.
            Play.Click("MapBooth1Timeline2Button");
            Assert.False(Play.Shown("MapBooth1Timeline1Preview"));
            Assert.True(Play.Shown("MapBooth1Timeline2Preview"));
            Play.Click("MapBooth1Timeline2CloseButton");
            Assert.False(Play.Shown("MapBooth1Timeline2Preview"));

            Play.Click("MapBooth1NextPageButton");
            Play.Click("MapBooth1Map1Button");
            Play.Click("MapBooth1Map2Button");
            Assert.False(Play.Shown("MapBooth1Map1Preview"));
            // Closing Map2's preview hides it, and the Map1 button is still shown, so closing
            // returns to the buttons.
            Play.Click("MapBooth1Map2CloseButton");
            Assert.False(Play.Shown("MapBooth1Map2Preview"));
            Assert.True(Play.Shown("MapBooth1Map1Button"));
        }

        [Fact]
        public void UsingOneBoothResetsEveryOtherToItsTopLevel()
        {
            Play.SceneInNormalPlay();
            // Four clicks across booths 1, 7 and 4 must raise StopVideo360 four times, and booth
            // 1's preview is cleared by the activity in the other booths.
            List<object[]> stopped = Raised(GameEvent.StopVideo360);
            Play.Click("MapBooth1Timeline1Button");
            Play.Click("MapBooth7NextPageButton");
            Play.Click("MapBooth7Gallery2OpenButton");
            Play.Click("MapBooth4NextButton");
            Play.Seconds(0.4f);
            Assert.False(Play.Shown("MapBooth1Timeline1Preview"));
            Assert.Equal(4, stopped.Count);

            // One more click, in booth 3, gives the fifth raise. It resets booth 7 to page 1 with
            // no pop-up and booth 4's list to the top (1). The waits of about 0.35 seconds let the
            // scroll animations finish.
            Play.Click("MapBooth3Gallery1OpenButton");
            Play.Seconds(0.35f);
            Assert.True(Play.Shown("MapBooth7Page1"));
            Assert.False(Play.Shown("MapBooth7Page2"));
            Assert.False(Play.Shown("MapBooth7Gallery2Root"));
            Assert.Equal(1f, Scrolled("MapBooth4View", true));
            Assert.True(Play.Shown("MapBooth3Gallery1Root"));
            Assert.Equal(5, stopped.Count);
        }

        [Fact]
        public void PopUpGalleryBuildsItsCardsStepsWithClampingCentresTheItemAndCloses()
        {
            Play.SceneInNormalPlay();
            Play.Click("MapBooth2Gallery1OpenButton");
            Play.Frames(1);
            // Opening the gallery builds its cards from its data, in order: two photo cards, then
            // one video card, each named as a prefab clone.
            Assert.Equal("Temples", Play.TextOf("MapBooth2Gallery1Title"));
            Transform content = GameObject.Find("MapBooth2Gallery1Content").transform;
            Assert.Equal(new[] { "MapPhotoCard(Clone)", "MapPhotoCard(Clone)", "MapVideoCard(Clone)" },
                Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).name));

            // Next scrolls over time rather than jumping. At 0.1 seconds it is partway; after a
            // further 0.25 seconds it sits at 0.5, which is index 1 of 3 items (1 / (3 - 1)).
            Play.Click("MapBooth2Gallery1NextButton");
            Play.Seconds(0.1f);
            Assert.InRange(Scrolled("MapBooth2Gallery1View"), 0.01f, 0.49f);
            Play.Seconds(0.25f);
            Assert.Equal(0.5f, Scrolled("MapBooth2Gallery1View"), 3);
            // A second next reaches index 2, the last item, so the next button hides at once.
            Play.Click("MapBooth2Gallery1NextButton");
            Assert.False(Play.Shown("MapBooth2Gallery1NextButton"));
            // Two previous clicks return to index 0 at position 0 and hide the previous button.
            Play.Click("MapBooth2Gallery1PreviousButton");
            Play.Click("MapBooth2Gallery1PreviousButton");
            Play.Seconds(0.35f);
            Assert.Equal(0f, Scrolled("MapBooth2Gallery1View"), 3);
            Assert.False(Play.Shown("MapBooth2Gallery1PreviousButton"));

            // Calling previous directly at the first item is clamped, so the position stays at 0.
            GameObject.Find("MapBooth2Gallery1").GetComponent<Booth7_PopUpGallery>().OnPreviousImageButtonClick();
            Assert.Equal(0f, Scrolled("MapBooth2Gallery1View"), 3);
            Play.Click("MapBooth2Gallery1CloseButton");
            Assert.False(Play.Shown("MapBooth2Gallery1Root"));
        }

        [Fact]
        public void ClonedCardsKeepTheButtonLabelsOfTheirPrefab()
        {
            Play.SceneInNormalPlay();
            Play.Click("MapBooth2Gallery1OpenButton");
            Play.Frames(1);
            CommonVideoMediaPage card = Card<CommonVideoMediaPage>("MapBooth2Gallery1");
            Assert.Equal("MapVideoCard(Clone)", card.name);
            // The play-button label must survive cloning from the prefab.
            Assert.Equal("▶", card.playButton.GetComponentInChildren<Text>().text);
        }

        [Fact]
        public void ScrollListsStepWithClampingCentreTheItemShowOnlyTheUsefulNavButtonAndResetToTheFirst()
        {
            Play.SceneInNormalPlay();
            Play.Click("MapBooth6NextButton");
            Play.Seconds(0.35f);
            // Booth 6's list holds four items, with position = 1 - index / 3. Index 1 gives 2/3,
            // index 3 gives 0, and the first item sits at 1.
            Assert.Equal(2f / 3f, Scrolled("MapBooth6View", true), 3);
            Play.Click("MapBooth6NextButton");
            Play.Click("MapBooth6NextButton");
            Play.Seconds(0.35f);
            Assert.Equal(0f, Scrolled("MapBooth6View", true), 3);
            Assert.False(Play.Shown("MapBooth6NextButton"));
            // At the last item the debug next call is clamped: the single previous click below
            // lands on 1/3, which is index 2.
            GameObject.Find("MapBooth6").GetComponent<BoothController_6>().OnDebugNextButtonClick();

            Play.Click("MapBooth6PreviousButton");
            Play.Seconds(0.35f);
            Assert.Equal(1f / 3f, Scrolled("MapBooth6View", true), 3);
            Assert.True(Play.Shown("MapBooth6PreviousButton"));
            Assert.False(Play.Shown("MapBooth6NextButton"));

            // ResetToTopLevel returns the list to index 0 (position 1) and shows next again, so
            // stepping restarts from the first item and reaches 2/3.
            GameObject.Find("MapBooth6").GetComponent<BoothController_6>().ResetToTopLevel();
            Play.Seconds(0.35f);
            Assert.Equal(1f, Scrolled("MapBooth6View", true), 3);
            Assert.True(Play.Shown("MapBooth6NextButton"));
            Play.Click("MapBooth6NextButton");
            Play.Seconds(0.35f);
            Assert.Equal(2f / 3f, Scrolled("MapBooth6View", true), 3);
        }

        [Fact]
        public void Booth8PlaysDayFromItsAssetAndNightFromItsFallbackUrl()
        {
            MainScene scene = Play.SceneInNormalPlay();
            List<object[]> played = Raised(GameEvent.PlayVideo360);
            // The day button switches the player into Player360VideoState and raises PlayVideo360
            // with a URL and the MapDay360 asset.
            Play.Click("MapBooth8DayButton");
            Assert.IsType<Player360VideoState>(scene.Player.CurrentState);
            Assert.Equal("https://www.youtube.com/watch?v=ElsaliaDay3", played[0][0]);
            Assert.Equal("MapDay360", ((YouTubeVideoSO)played[0][1]).name);

            var booth = GameObject.Find("MapBooth8").GetComponent<BoothController_8>();
            // The night video is raised from its URL field alone, with a null asset in slot 1.
            booth.PlayNightVideo();
            Assert.Equal(new object[] { "https://www.youtube.com/watch?v=ElsaliaNigh", null }, played[1]);

            // A whitespace-only URL counts as empty: it logs a message and raises nothing, so the
            // count stays at two.
            booth.Set("nightVideoUrl", " ");
            booth.PlayNightVideo();
            Assert.True(Play.Logged("[BoothController_8] Night video URL is empty."));
            Assert.Equal(2, played.Count);
        }

        [Fact]
        public void VideoCardsPlayInlineAs2DOrAs360AndA2DCardReturnsToIdleOnStopOrEnd()
        {
            MainScene scene = Play.SceneInNormalPlay();
            List<object[]> played2D = Raised(GameEvent.PlayVideo2D);
            List<object[]> stopped2D = Raised(GameEvent.StopVideo2D);
            Play.Click("MapBooth5Gallery1OpenButton");
            Play.Frames(1);
            // The photo card takes its thumbnail sprite, title and description from its asset.
            var photo = Card<CommonPhotoMediaPage>("MapBooth5Gallery1");
            Assert.Equal("MapGate", photo.thumbnailImage.sprite.name);
            Assert.Equal("Temple Gate", photo.titleText.text);
            Assert.Equal("The stone gate before the temple.", photo.descriptionText.text);

            var video = Card<CommonVideoMediaPage>("MapBooth5Gallery1");
            // Playing a 2D card raises PlayVideo2D once and swaps the thumbnail for the inline
            // screen.
            video.playButton.onClick.Invoke();
            Assert.Equal("https://www.youtube.com/watch?v=ElsaliaFest", played2D.Single()[0]);
            Assert.True(video.video2DScreen.activeSelf);
            Assert.False(video.thumbnailImage.gameObject.activeSelf);
            // Stop raises StopVideo2D and brings back the play button in place of the screen.
            video.stop2DVideoButton.onClick.Invoke();
            Assert.Single(stopped2D);
            Assert.False(video.video2DScreen.activeSelf);
            Assert.True(video.playButton.gameObject.activeSelf);
            // With ClipSeconds at 2, the stop button is still up after 1 second and gone after 3,
            // once the clip has ended, so the card returns to idle by itself.
            HISPlayerManager.ClipSeconds = 2f;
            video.playButton.onClick.Invoke();
            Play.Seconds(1f);
            Assert.True(video.stop2DVideoButton.gameObject.activeSelf);
            Play.Seconds(2f);
            Assert.False(video.stop2DVideoButton.gameObject.activeSelf);

            Play.Click("MapBooth5Gallery2OpenButton");
            Play.Frames(1);
            // A 360 card changes the player state and sets the YouTube player's URL instead of
            // raising PlayVideo2D, so the 2D count stays at two.
            Card<CommonVideoMediaPage>("MapBooth5Gallery2").playButton.onClick.Invoke();
            Assert.IsType<Player360VideoState>(scene.Player.CurrentState);
            Assert.Equal("https://www.youtube.com/watch?v=ElsaliaDeck", scene.Player.youtubePlayer.youtubeUrl);
            Assert.Equal(2, played2D.Count);
        }

        [Fact]
        public void CardsWarnOnMissingAssetsAndABlankUrlSendsNothing()
        {
            // Only the scene is built, not normal play, and one frame is stepped so the cards can
            // initialize first.
            Play.Scene();
            List<object[]> played = Raised(GameEvent.PlayVideo360);
            Play.Frames(1);
            var card = GameObject.Find("MapMiniGalleryPhoto").GetComponent<CommonPhotoMediaPage>();
            // Initialize(null) logs a message, and photoSO still names MapGate afterwards.
            card.Initialize(null);
            Assert.True(Play.Logged("[CommonPhotoMediaPage] photoSO is null"));
            Assert.Equal("MapGate", card.photoSO.name);

            var video = GameObject.Find("MapMiniGallery").GetComponentInChildren<CommonVideoMediaPage>(true);
            // An empty youtubeURL makes the data invalid: the debug play logs a message and raises
            // no PlayVideo360.
            video.Initialize(new YouTubeVideoSO().Set("youtubeURL", ""));
            video.OnDebugPlay();
            Assert.True(Play.Logged("[CommonVideoMediaPage] Invalid video data, cannot play video."));
            Assert.Empty(played);
        }

        [Fact]
        public void MiniGalleryShowsOneItemAtATimeWithArrowsHiddenAtTheEnds()
        {
            Play.SceneInNormalPlay();
            // The first of the three items is a photo, so the previous arrow is hidden and the
            // video view is off.
            Assert.Equal("Temples", Play.TextOf("MapMiniGalleryTitle"));
            Assert.Equal("Temple Gate", Play.TextOf("MapMiniGalleryPhotoTitle"));
            Assert.False(Play.Shown("MapMiniGalleryPreviousButton"));
            Assert.False(Play.Shown("MapMiniGalleryVideo"));

            Play.Click("MapMiniGalleryNextButton");
            Assert.Equal("Main Hall", Play.TextOf("MapMiniGalleryPhotoTitle"));
            // The third item is a video: the video view replaces the photo view, and next hides
            // because this is the end.
            Play.Click("MapMiniGalleryNextButton");
            Assert.False(Play.Shown("MapMiniGalleryPhoto"));
            Assert.Equal("Temple Festival", Play.TextOf("MapMiniGalleryVideoTitle"));
            Assert.False(Play.Shown("MapMiniGalleryNextButton"));

            var gallery = GameObject.Find("MapMiniGallery").GetComponent<MiniGallery>();
            // The debug next call at the last item leaves MapFestival current.
            gallery.OnDebugToTheNextPhotoMediaPage();
            Assert.Equal("MapFestival", gallery.currentMediaItemBaseSO.name);
            Play.Click("MapMiniGalleryPreviousButton");
            Assert.Equal("Main Hall", Play.TextOf("MapMiniGalleryPhotoTitle"));
            Assert.True(Play.Shown("MapMiniGalleryNextButton"));

            // With subTopic cleared, ShowPhoto(0) leaves both arrows hidden.
            gallery.subTopic = null;
            gallery.ShowPhoto(0);
            Assert.False(Play.Shown("MapMiniGalleryPreviousButton"));
            Assert.False(Play.Shown("MapMiniGalleryNextButton"));
        }
    }
}
