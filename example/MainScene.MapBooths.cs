/*
 * Builds eight VR-map booth panels, each controller added to its own canvas and tied to a single
 * VrMap_BoothCoordinator, plus a mini gallery. CreateMapBooths creates the coordinator, the two
 * sub-topic assets and the three card templates before any booth. That order matters because
 * MapBooth hands each booth mapCoordinator and MapPopUp reads mapTemples, mapHarbour and the card
 * fields, all null until set. The helpers compose UI hierarchies by name, prefixing each child
 * with its parent's name, and fill controller fields either directly or through Inspector.Set.
 */
using System.Collections.Generic;
using ELSALIA.GallerySystem;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public sealed partial class MainScene
    {
        /// <summary>
        /// This same list object is given to the coordinator, so every booth MapBooth adds to it
        /// later appears in the coordinator's list as well.
        /// </summary>
        private readonly List<GameObject> mapBooths = new List<GameObject>();
        private VrMap_BoothCoordinator mapCoordinator;
        /// <summary>
        /// mapTemples, mapHarbour and the three cards below are state shared with MapPopUp and the
        /// mini gallery, and are set once in CreateMapBooths.
        /// </summary>
        private SubTopicSO mapTemples;
        private SubTopicSO mapHarbour;
        private CommonPhotoMediaPage mapPhotoCard;
        private CommonVideoMediaPage mapVideoCard;
        private CommonVideoMediaPage map360Card;

        /// <summary>
        /// The VR-map booths (x 20..28, z -20..-10), each a panel MapBooth1..8 listed by the
        /// coordinator: booth 1 with timeline and map previews on two pages; booths 2, 3, 5 and 7
        /// opening pop-up galleries of the Temples sub-topic (2D video cards) and the Harbour
        /// sub-topic (360 video cards), on two pages except booth 5; booths 4 and 6 scroll lists;
        /// booth 8 day and night 360 videos. Beside them a mini gallery of the Temples sub-topic.
        /// </summary>
        private void CreateMapBooths()
        {
            // The coordinator receives the list while it is still empty; it fills as the booths
            // are built.
            mapCoordinator = new GameObject("MapBoothCoordinator").AddComponent<VrMap_BoothCoordinator>()
                .Set("boothObjects", mapBooths);
            // Temples has two photos and a 2D video; Harbour has a photo and a 360 video, matching
            // the 2D and 360 cards they are paired with in MapPopUpBooth.
            mapTemples = SubTopic("MapTemples", "Map/Temples",
                Photo("MapGate", "Map/Temples/Gate", "Map/Photos/Gate"),
                Photo("MapHall", "Map/Temples/Hall", "Map/Photos/Hall"),
                Video("MapFestival", "Map/Temples/Festival", "https://www.youtube.com/watch?v=ElsaliaFest", false));
            mapHarbour = SubTopic("MapHarbour", "Map/Harbour",
                Photo("MapPier", "Map/Harbour/Pier", "Map/Photos/Pier"),
                Video("MapDeck360", "Map/Harbour/Deck360", "https://www.youtube.com/watch?v=ElsaliaDeck", true));

            // The card prefabs are assets under an inactive holder, as GalleryPrefabs.
            var prefabs = new GameObject("MapPrefabs");
            // The holder is inactive before the cards are added, so the card templates do not
            // wake, as with GalleryPrefabs.
            prefabs.SetActive(false);
            mapPhotoCard = MapPhotoCard("MapPhotoCard", prefabs.transform);
            mapVideoCard = MapVideoCard("MapVideoCard", prefabs.transform, CommonVideoMediaType.Video2D);
            map360Card = MapVideoCard("Map360Card", prefabs.transform, CommonVideoMediaType.Video360);

            // The booths stand at height 1.5 in two rows, z -11 for booths 1 to 4 and z -15 for
            // booths 5 to 8.
            var booth1 = MapBooth<BoothController_1>(1, 20.5f, -11f, out RectTransform canvas1);
            // Timeline previews go on page 1 and map previews on page 2.
            MapPages(booth1, canvas1, out Transform timelines, out Transform maps);
            booth1.timeLineButtonMappings = new List<TimeLineButtonMapping>();
            booth1.mapButtonMappings = new List<MapButtonMapping>();
            // Each pass adds one timeline and one map mapping, so both lists end with two entries
            // whose open, close and preview objects belong together.
            for (int i = 1; i <= 2; i++)
            {
                GameObject preview = MapPreview("MapBooth1Timeline" + i, timelines, out Button open, out Button close);
                booth1.timeLineButtonMappings.Add(new TimeLineButtonMapping { timeLineButton = open, closeButton = close, targetPreviewObject = preview });
                preview = MapPreview("MapBooth1Map" + i, maps, out open, out close);
                booth1.mapButtonMappings.Add(new MapButtonMapping { mapButton = open, closeButton = close, targetPreviewObject = preview });
            }

            // Booth 5 passes false and so has no pages; its two open buttons sit directly on its
            // canvas.
            MapPopUpBooth<BoothController_2>(2, 23f, -11f, true);
            MapPopUpBooth<BoothController_3>(3, 25.5f, -11f, true);
            MapScrollBooth<BoothController_4>(4, 27.5f, -11f);
            MapPopUpBooth<BoothController_5>(5, 20.5f, -15f, false);
            MapScrollBooth<BoothController_6>(6, 23f, -15f);
            MapPopUpBooth<BoothController_7>(7, 25.5f, -15f, true);

            // Booth 8 gets its day video as a video asset but its night video as a bare URL
            // string.
            MapBooth<BoothController_8>(8, 27.5f, -15f, out RectTransform canvas8)
                .Set("dayButton", MakeButton("MapBooth8DayButton", canvas8, "Day"))
                .Set("nightButton", MakeButton("MapBooth8NightButton", canvas8, "Night"))
                .Set("dayVideoSO", Video("MapDay360", "Map/Day360", "https://www.youtube.com/watch?v=ElsaliaDay3", true))
                .Set("nightVideoUrl", "https://www.youtube.com/watch?v=ElsaliaNigh");

            // The mini gallery canvas has no parent and stands at (24, 1.5, -19), south of the
            // booth rows.
            RectTransform mini = Canvas("MapMiniGallery", null);
            mini.position = new Vector3(24f, 1.5f, -19f);
            var gallery = mini.gameObject.AddComponent<MiniGallery>();
            gallery.subTopic = mapTemples;
            gallery.subTopicTitleText = Label("MapMiniGalleryTitle", mini, "");
            gallery.previousImageButton = MakeButton("MapMiniGalleryPreviousButton", mini, "<");
            gallery.nextImageButton = MakeButton("MapMiniGalleryNextButton", mini, ">");
            // The mini gallery gets its own active photo and 2D video cards rather than the
            // templates, and each card's root is the card object itself.
            gallery.commonPhotoMediaPage = MapPhotoCard("MapMiniGalleryPhoto", mini);
            gallery.commonPhotoMediaPageRoot = gallery.commonPhotoMediaPage.gameObject;
            gallery.commonVideoMediaPage = MapVideoCard("MapMiniGalleryVideo", mini, CommonVideoMediaType.Video2D);
            gallery.commonVideoMediaPageRoot = gallery.commonVideoMediaPage.gameObject;
        }

        /// <summary>A booth panel MapBoothN with its controller, reporting to the coordinator and listed by it.</summary>
        private T MapBooth<T>(int number, float x, float z, out RectTransform canvas) where T : Component
        {
            // The canvas is listed in mapBooths before its controller is added, so the
            // coordinator's list holds the canvas objects, not the controllers.
            canvas = Canvas("MapBooth" + number, null);
            canvas.position = new Vector3(x, 1.5f, z);
            mapBooths.Add(canvas.gameObject);
            // T must declare a field named boothCoordinator on itself or a base class, or Set
            // throws MissingFieldException.
            return canvas.gameObject.AddComponent<T>().Set("boothCoordinator", mapCoordinator);
        }

        /// <summary>Page roots …Page1 and …Page2 (hidden) and the page buttons, only Next shown.</summary>
        private static void MapPages(Component booth, Transform canvas, out Transform page1, out Transform page2)
        {
            // Names derive from the canvas name, for example MapBooth1Page1; page 2 and the
            // previous button start hidden while page 1 and the next button stay visible.
            page1 = Panel(canvas.name + "Page1", canvas);
            page2 = Panel(canvas.name + "Page2", canvas);
            page2.gameObject.SetActive(false);
            Button previous = MakeButton(canvas.name + "PreviousPageButton", canvas, "<");
            previous.gameObject.SetActive(false);
            // The booth must declare all four of these fields, or Set throws
            // MissingFieldException.
            booth.Set("page1RootObject", page1.gameObject)
                .Set("page2RootObject", page2.gameObject)
                .Set("previousPageButton", previous)
                .Set("nextPageButton", MakeButton(canvas.name + "NextPageButton", canvas, ">"));
        }

        /// <summary>A button NAMEButton and its hidden preview NAMEPreview holding NAMECloseButton.</summary>
        private static GameObject MapPreview(string name, Transform page, out Button open, out Button close)
        {
            // Substring(9) drops the first nine characters, the MapBooth1 prefix, so
            // MapBooth1Timeline2 gets the label Timeline2 and MapBooth1Map1 gets Map1; a name
            // shorter than nine characters would throw.
            open = MakeButton(name + "Button", page, name.Substring(9));
            RectTransform preview = Panel(name + "Preview", page);
            close = MakeButton(name + "CloseButton", preview, "×");
            // The preview is hidden only after its close button has been created inside it.
            preview.gameObject.SetActive(false);
            return preview.gameObject;
        }

        /// <summary>A booth with the Temples pop-up (…Gallery1) and the Harbour pop-up (…Gallery2), opened from pages 1 and 2.</summary>
        private void MapPopUpBooth<T>(int number, float x, float z, bool paged) where T : Component
        {
            T booth = MapBooth<T>(number, x, z, out RectTransform canvas);
            // Without pages, both open buttons fall back to the canvas itself.
            Transform page1 = canvas;
            Transform page2 = canvas;
            if (paged)
            {
                MapPages(booth, canvas, out page1, out page2);
            }

            // Gallery1 pairs Temples with the 2D card and opens from page 1; Gallery2 pairs
            // Harbour with the 360 card and opens from page 2.
            booth.Set("buttonPopUpMappings", new List<ButtonPopUpMapping>
            {
                MapPopUp(canvas.name + "Gallery1", page1, canvas, mapTemples, mapVideoCard),
                MapPopUp(canvas.name + "Gallery2", page2, canvas, mapHarbour, map360Card)
            });
        }

        /// <summary>
        /// A pop-up gallery NAME › NAMERoot › NAMETitle, NAMECloseButton, NAMEPreviousButton,
        /// NAMENextButton, NAMEView (one card wide) › NAMEContent (a row of the cards), and its
        /// NAMEOpenButton.
        /// </summary>
        private ButtonPopUpMapping MapPopUp(string name, Transform buttonParent, Transform canvas, SubTopicSO subTopic,
            CommonVideoMediaPage videoCard)
        {
            // The pop-up component sits on the outer panel, while its visible parts live under the
            // Root child passed as contentRootObject.
            RectTransform gallery = Panel(name, canvas);
            RectTransform root = Panel(name + "Root", gallery);
            var popUp = gallery.gameObject.AddComponent<Booth7_PopUpGallery>();
            popUp.subTopic = subTopic;
            popUp.contentRootObject = root.gameObject;
            popUp.subTopicTitleText = Label(name + "Title", root, "");
            popUp.closeButton = MakeButton(name + "CloseButton", root, "×");
            popUp.previousImageButton = MakeButton(name + "PreviousButton", root, "<");
            popUp.nextImageButton = MakeButton(name + "NextButton", root, ">");
            RectTransform view = Panel(name + "View", root);
            // The view serves as its own ScrollRect viewport, with the content panel inside it.
            popUp.scrollRect = view.gameObject.AddComponent<ScrollRect>();
            popUp.scrollRect.viewport = view;
            popUp.scrollRectContent = Panel(name + "Content", view);
            // The content is 100 units wide per media item, so Temples with three items gets 300 x
            // 100 and Harbour with two gets 200 x 100.
            popUp.scrollRectContent.sizeDelta = new Vector2(100f * subTopic.MediaItems.Count, 100f);
            popUp.horizontalLayoutGroup = popUp.scrollRectContent.gameObject.AddComponent<HorizontalLayoutGroup>();
            // The card templates come from the inactive MapPrefabs holder and are shared by every
            // pop-up.
            popUp.photoMediaPagePrefab = mapPhotoCard;
            popUp.videoMediaPagePrefab = videoCard;
            // Substring(3) drops the three-character Map prefix from the asset name, so MapTemples
            // gets the label Temples and MapHarbour gets Harbour.
            return new ButtonPopUpMapping { openButton = MakeButton(name + "OpenButton", buttonParent, subTopic.name.Substring(3)), popUpGallery = popUp };
        }

        /// <summary>
        /// A booth with a nav button (…Nav › …PreviousButton, …NextButton) and a list …View (one item
        /// high) › …Content › …Item1..4.
        /// </summary>
        private void MapScrollBooth<T>(int number, float x, float z) where T : Component
        {
            T booth = MapBooth<T>(number, x, z, out RectTransform canvas);
            // The nav component sits on its own panel, and the up and down buttons are its
            // children.
            var nav = Panel(canvas.name + "Nav", canvas).gameObject.AddComponent<ScrollView_NavButton>();
            nav.previousButton = MakeButton(canvas.name + "PreviousButton", nav.transform, "▲");
            nav.nextButton = MakeButton(canvas.name + "NextButton", nav.transform, "▼");
            RectTransform view = Panel(canvas.name + "View", canvas);
            var scroll = view.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = view;
            RectTransform content = Panel(canvas.name + "Content", view);
            // The content is 400 units tall for four items of 100 each.
            content.sizeDelta = new Vector2(100f, 400f);
            var items = new List<RectTransform>();
            for (int i = 1; i <= 4; i++)
            {
                // Label returns a UI Text, whose object has a RectTransform, so the cast holds.
                items.Add((RectTransform)Label(canvas.name + "Item" + i, content, "Photo " + i).transform);
            }

            // The booth gets a one-element nav list and the four labels as its scroll targets, in
            // order.
            booth.Set("scrollViewNavButtons", new List<ScrollView_NavButton> { nav })
                .Set("scrollRect", scroll)
                .Set("scrollRectContent", content)
                .Set("verticalLayoutGroup", content.gameObject.AddComponent<VerticalLayoutGroup>())
                .Set("scrollRectTargetObjects", items);
        }

        /// <summary>A photo card NAME › NAMEImage, NAMETitle, NAMEDescription.</summary>
        private static CommonPhotoMediaPage MapPhotoCard(string name, Transform parent)
        {
            RectTransform card = Panel(name, parent);
            var page = card.gameObject.AddComponent<CommonPhotoMediaPage>();
            // The photo card's image, title and description are child objects named after the
            // card.
            page.thumbnailImage = Panel(name + "Image", card).gameObject.AddComponent<Image>();
            page.titleText = Label(name + "Title", card, "");
            page.descriptionText = Label(name + "Description", card, "");
            return page;
        }

        /// <summary>A video card NAME › NAMEImage, NAMETitle, NAMEDescription, NAMEPlayButton and the hidden NAMEScreen, NAMEStopButton.</summary>
        private static CommonVideoMediaPage MapVideoCard(string name, Transform parent, CommonVideoMediaType type)
        {
            RectTransform card = Panel(name, parent);
            var page = card.gameObject.AddComponent<CommonVideoMediaPage>();
            // The card's media type is set when it is built; MapPopUp passes the 2D or 360 variant
            // per sub-topic.
            page.mediaType = type;
            page.thumbnailImage = Panel(name + "Image", card).gameObject.AddComponent<Image>();
            page.titleText = Label(name + "Title", card, "");
            page.descriptionText = Label(name + "Description", card, "");
            // The screen and the stop button start hidden, so only the play button shows among the
            // controls.
            page.video2DScreen = Panel(name + "Screen", card).gameObject;
            page.video2DScreen.SetActive(false);
            page.playButton = MakeButton(name + "PlayButton", card, "▶");
            page.stop2DVideoButton = MakeButton(name + "StopButton", card, "■");
            page.stop2DVideoButton.gameObject.SetActive(false);
            return page;
        }
    }
}
