/*
 * Builds the gallery from in-memory data assets (booths, sub-topics, photo and video items), UI
 * templates parked under an inactive holder, two booths and a display wall. CreateGallery builds
 * the data bottom-up, with MediaItem under Photo and Video feeding SubTopic and then Booth, so
 * each parent receives finished children. It then builds the thumbnail page and the sub-topic card
 * page and passes the same data and templates to both CreateGalleryBooth calls before wiring the
 * wall in CreateGalleryDisplay. Private fields are filled by name through Inspector.Set, so a
 * renamed field throws MissingFieldException while the scene is being built.
 */
using System.Collections.Generic;
using ELSALIA.GallerySystem;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The gallery (x -16..-6, z 10..14): GalleryManager; two booths showing the same two sub-topics,
    /// the first by sub-topic cards, the second straight as a media grid; a media display wall
    /// whose buttons call MediaDisplayController as the Inspector's On Click () entries would.
    /// </summary>
    public sealed partial class MainScene
    {
        private void CreateGallery()
        {
            // The manager is only added; nothing here assigns its fields.
            new GameObject("GalleryManager").AddComponent<GalleryManager>();

            // Five photos; the first, Market, becomes the sub-topic thumbnail through SubTopic's
            // items[0].
            SubTopicSO streets = SubTopic("Streets", "Gallery/Streets",
                Photo("Market", "Gallery/Streets/Market", "Gallery/Photos/Market"),
                Photo("Temple", "Gallery/Streets/Temple", "Gallery/Photos/Temple"),
                Photo("Station", "Gallery/Streets/Station", "Gallery/Photos/Station"),
                Photo("Harbour", "Gallery/Streets/Harbour", "Gallery/Photos/Harbour"),
                Photo("Bridge", "Gallery/Streets/Bridge", "Gallery/Photos/Bridge"));
            // One photo and two videos; only the last has is360 true and so gets
            // MediaType.Video360.
            SubTopicSO films = SubTopic("Films", "Gallery/Films",
                Photo("Cinema", "Gallery/Films/Cinema", "Gallery/Photos/Cinema"),
                Video("Parade", "Gallery/Films/Parade", "https://www.youtube.com/watch?v=ElsaliaPara", false),
                Video("Square360", "Gallery/Films/Square360", "https://www.youtube.com/watch?v=ElsaliaSq36", true));
            // The first booth's cover is its own photo item, built from the booth's term rather
            // than taken from a sub-topic.
            BoothSO booth = Booth("CityMemories", "Gallery/Booth",
                Photo("CityMemories", "Gallery/Booth", "Gallery/Photos/CityMemories"), streets, films);
            // The second booth reuses the first films item, read back through MediaItems, as its
            // cover and lists the same two sub-topic instances in the same order.
            BoothSO booth2 = Booth("CityPictures", "Gallery2/Booth", films.MediaItems[0], streets, films);

            // The prefabs are assets, not scene objects: they sit under an inactive holder and never wake.
            var prefabs = new GameObject("GalleryPrefabs");
            // The holder is deactivated before anything is added beneath it, so the template
            // components are created on objects inactive in the hierarchy and Unity does not wake
            // them.
            prefabs.SetActive(false);
            RectTransform thumbnail = Panel("GalleryPhotoThumbnail", prefabs.transform);
            // The thumbnail template carries PhotoThumbnailUI, an Image and a Button on one
            // object, with the title label as a child.
            var thumbnailUI = thumbnail.gameObject.AddComponent<PhotoThumbnailUI>();
            thumbnailUI.thumbnailImage = thumbnail.gameObject.AddComponent<Image>();
            thumbnailUI.selectButton = thumbnail.gameObject.AddComponent<Button>();
            thumbnailUI.titleText = Label("GalleryPhotoThumbnailTitle", thumbnail, "");
            var page = Panel("GalleryPage", prefabs.transform).gameObject.AddComponent<GalleryPageController>();
            page.photoThumbnailPrefab = thumbnailUI;
            // The page's thumbnail container is its own transform, so the page object is also the
            // parent for its thumbnails.
            page.thumbnailContainer = page.transform;

            RectTransform cardPage = Panel("GallerySubTopicPage", prefabs.transform);
            var cards = new List<SubTopicThumbnailUI>();
            // The four card slots share the child name GallerySubTopicCardTitle, which is distinct
            // only by parent.
            for (int i = 1; i <= 4; i++)
            {
                RectTransform card = Panel("GallerySubTopicCard" + i, cardPage);
                cards.Add(card.gameObject.AddComponent<SubTopicThumbnailUI>()
                    .Set("thumbnailImage", card.gameObject.AddComponent<Image>())
                    .Set("selectButton", card.gameObject.AddComponent<Button>())
                    .Set("titleText", Label("GallerySubTopicCardTitle", card, "")));
            }

            // The sub-topic page receives all four cards as its slots, in creation order.
            cardPage.gameObject.AddComponent<SubTopicGalleryPageController>().Set("thumbnailSlots", cards);

            // The booths stand 6 m apart at x -8 and -14; only the navigation mode and data
            // differ, and both reference the same template objects.
            CreateGalleryBooth("Gallery", new Vector3(-8f, 0f, 12f), booth, GalleryNavigationMode.SubTopicSelection,
                page.gameObject, cardPage.gameObject);
            CreateGalleryBooth("Gallery2", new Vector3(-14f, 0f, 12f), booth2, GalleryNavigationMode.DirectToMedia,
                page.gameObject, cardPage.gameObject);
            // The wall is given the first booth and both sub-topics, the same instances the booths
            // hold.
            CreateGalleryDisplay(booth, streets, films);
        }

        /// <summary>A booth: its BoothController, a 4 x 4 m trigger zone and its canvas, names prefixed.</summary>
        private static void CreateGalleryBooth(string prefix, Vector3 position, BoothSO data, GalleryNavigationMode mode,
            GameObject pagePrefab, GameObject subTopicPagePrefab)
        {
            // The booth root is placed first because the zone and canvas below are positioned from
            // it or parented to it.
            var boothObject = new GameObject(prefix + "Booth");
            boothObject.transform.position = position;
            var booth = boothObject.AddComponent<BoothController>();

            // The zone is made at the booth's world position and then reparented with
            // worldPositionStays true, so it keeps that position as a child.
            GameObject zone = Zone(prefix + "BoothZone", boothObject.transform.position, new Vector3(4f, 2f, 4f));
            zone.transform.SetParent(boothObject.transform, true);
            zone.AddComponent<BoothTrigger>().boothController = booth;

            RectTransform canvas = Canvas(prefix + "BoothCanvas", boothObject.transform);
            booth.Set("boothTitleText", Label(prefix + "BoothTitle", canvas, ""))
                .Set("boothThumbnailImage", Panel(prefix + "Cover", canvas).gameObject.AddComponent<Image>())
                .Set("mediaTitleText", Label(prefix + "MediaTitle", canvas, ""))
                .Set("mediaDescriptionText", Label(prefix + "MediaDescription", canvas, ""));
            // These three panels are each handed over twice below: the card grid and media grid as
            // both page containers and mode roots, and the single panel as the single-media root.
            RectTransform cards = Panel(prefix + "SubTopicGrid", canvas);
            RectTransform grid = Panel(prefix + "Grid", canvas);
            RectTransform single = Panel(prefix + "SingleMedia", canvas);
            // The single-media panel holds the photo image, the video component and the five
            // playback and photo buttons.
            booth.Set("photoDisplayImage", Panel(prefix + "Photo", single).gameObject.AddComponent<Image>())
                .Set("youtubeSimplified", Panel(prefix + "Video", single).gameObject.AddComponent<YoutubeSimplified>())
                .Set("playVideoButton", MakeButton(prefix + "PlayVideoButton", single, "▶"))
                .Set("open360VideoButton", MakeButton(prefix + "Open360Button", single, "360°"))
                .Set("close360VideoButton", MakeButton(prefix + "Close360Button", single, "×"))
                .Set("previousPhotoButton", MakeButton(prefix + "PreviousPhotoButton", single, "<"))
                .Set("nextPhotoButton", MakeButton(prefix + "NextPhotoButton", single, ">"));
            RectTransform pageButtons = Panel(prefix + "PageButtons", canvas);
            // The page-button panel is also passed whole as changePageButtonContainer, holding the
            // previous and next page buttons.
            booth.Set("previousPageButton", MakeButton(prefix + "PreviousPageButton", pageButtons, "<<"))
                .Set("nextPageButton", MakeButton(prefix + "NextPageButton", pageButtons, ">>"))
                .Set("returnButton", MakeButton(prefix + "ReturnButton", canvas, "↩"))
                .Set("changePageButtonContainer", pageButtons.gameObject)
                .Set("navigationMode", mode)
                .Set("boothData", data)
                .Set("galleryPagePrefab", pagePrefab)
                .Set("galleryPageContainer", grid)
                .Set("subTopicPagePrefab", subTopicPagePrefab)
                .Set("subTopicPageContainer", cards)
                .Set("gridModeUI", grid.gameObject)
                .Set("subTopicGridUI", cards.gameObject)
                .Set("singleMediaUI", single.gameObject);
        }

        /// <summary>A display wall: MediaDisplayController and the buttons calling its public methods.</summary>
        private static void CreateGalleryDisplay(BoothSO booth, SubTopicSO streets, SubTopicSO films)
        {
            // The wall canvas has no parent and is placed 2 m up at z 14.
            RectTransform canvas = Canvas("GalleryDisplayCanvas", null);
            canvas.position = new Vector3(-8f, 2f, 14f);
            RectTransform grid = Panel("GalleryDisplayGrid", canvas);
            RectTransform single = Panel("GalleryDisplaySingle", canvas);
            // Set returns its target typed as MediaDisplayController, so the chain yields the
            // controller for the listeners below.
            var display = canvas.gameObject.AddComponent<MediaDisplayController>()
                .Set("gridModeUI", grid.gameObject)
                .Set("singleMediaUI", single.gameObject)
                .Set("photoDisplayImage", Panel("GalleryDisplayPhoto", single).gameObject.AddComponent<Image>())
                .Set("youtubePlayer", Panel("GalleryDisplayVideo", single).gameObject.AddComponent<YoutubeSimplifiedRequest>());

            // These listeners are added at runtime and capture the booth and sub-topic instances
            // built in CreateGallery; they are not persistent Inspector entries.
            MakeButton("GalleryDisplayBoothButton", canvas, "Booth").onClick.AddListener(() => display.ShowGridMode(booth));
            MakeButton("GalleryDisplayStreetsButton", canvas, "Streets").onClick.AddListener(() => display.SelectSubTopic(streets));
            MakeButton("GalleryDisplayFilmsButton", canvas, "Films").onClick.AddListener(() => display.SelectSubTopic(films));
            // The button labelled 3 passes index 2.
            MakeButton("GalleryDisplayThirdButton", canvas, "3").onClick.AddListener(() => display.SelectMediaByIndex(2));
            // Method groups bind to this display instance.
            MakeButton("GalleryDisplayPreviousButton", canvas, "<").onClick.AddListener(display.NavigateToPrevious);
            MakeButton("GalleryDisplayNextButton", canvas, ">").onClick.AddListener(display.NavigateToNext);
            MakeButton("GalleryDisplayPauseButton", canvas, "Pause").onClick.AddListener(display.PauseVideo);
            MakeButton("GalleryDisplayResumeButton", canvas, "Resume").onClick.AddListener(display.ResumeVideo);
            MakeButton("GalleryDisplayStopButton", canvas, "Stop").onClick.AddListener(display.StopVideo);
        }

        /// <summary>A booth asset; its title and description are the I2 terms term + "/Title" and "/Description".</summary>
        private static BoothSO Booth(string id, string term, MediaItemBaseSO cover, params SubTopicSO[] subTopics)
        {
            // The term is expanded into two I2 terms, for example Gallery/Booth into
            // Gallery/Booth/Title and Gallery/Booth/Description. The sub-topics are copied into a
            // new list instead of keeping the params array.
            return new BoothSO { name = id }.Set("boothID", id)
                .Set("thumbnailMediaItem", cover)
                .Set("titleLocKey", new LocalizedString { mTerm = term + "/Title" })
                .Set("descriptionLocKey", new LocalizedString { mTerm = term + "/Description" })
                .Set("subTopics", new List<SubTopicSO>(subTopics));
        }

        /// <summary>A sub-topic asset of the given items, the first one its thumbnail; texts as for Booth.</summary>
        private static SubTopicSO SubTopic(string id, string term, params MediaItemBaseSO[] items)
        {
            // At least one item is required; with none, items[0] throws IndexOutOfRangeException.
            return new SubTopicSO { name = id, subTopicID = id }
                .Set("titleLocKey", new LocalizedString { mTerm = term + "/Title" })
                .Set("descriptionLocKey", new LocalizedString { mTerm = term + "/Description" })
                .Set("mediaItems", new List<MediaItemBaseSO>(items))
                .Set("thumbnailMediaItem", items[0]);
        }

        /// <summary>A photo asset loaded by its Addressables key; its thumbnail is a blank sprite named id.</summary>
        private static PhotoSO Photo(string id, string term, string addressableKey)
        {
            return MediaItem(new PhotoSO(), id, MediaType.Photo, term).Set("addressableKey", addressableKey);
        }

        /// <summary>A YouTube video asset, 2D or 360; its thumbnail is a blank sprite named id.</summary>
        private static YouTubeVideoSO Video(string id, string term, string url, bool is360)
        {
            // is360 selects both the media type and the is360Video flag, so the two stay
            // consistent.
            return MediaItem(new YouTubeVideoSO(), id, is360 ? MediaType.Video360 : MediaType.Video2D, term)
                .Set("youtubeURL", url)
                .Set("is360Video", is360);
        }

        private static T MediaItem<T>(T item, string id, MediaType type, string term) where T : MediaItemBaseSO
        {
            // Each item gets its own blank 2 x 2 texture, with the sprite covering all of it and
            // the pivot at its centre.
            Sprite thumbnail = Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
            thumbnail.name = id;
            item.name = id;
            // Every item built here has hasTitle true and takes its title and description terms
            // from its term.
            return item.Set("mediaID", id)
                .Set("mediaType", type)
                .Set("thumbnail", thumbnail)
                .Set("hasTitle", true)
                .Set("titleLocKey", new LocalizedString { mTerm = term + "/Title" })
                .Set("descriptionLocKey", new LocalizedString { mTerm = term + "/Description" });
        }
    }
}
