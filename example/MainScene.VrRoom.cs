/*
 * Builds the VR room's booths from three YouTubeVideoSO assets made up front. A
 * VrRoom_BoothCoordinator is created first and handed to both booth builders, then given the two
 * booth objects they return, so each booth and the coordinator refer to each other. The gallery
 * booth's pages come from RoomPage, each a thumbnail view with one button and a hidden gallery
 * view. The 360 wall and two YoutubeVRController objects reuse the same assets' URLs, and those
 * players are bound to the Windows rig's camera.
 */
using System.Collections.Generic;
using ELSALIA.GallerySystem;
using I2.Loc;
using LightShaft.Scripts;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
    /// <summary>
    /// The VR room (x -25..-20, z -20..-10): a gallery booth of two pages (photos; 360 videos), a map
    /// booth of a 360 and a 2D video, their coordinator, a 360 wall of a video page and a photo page,
    /// and two YouTube player objects (a 2D and a 360 URL).
    /// </summary>
    public sealed partial class MainScene
    {
        private void CreateVrRoom()
        {
            // Harbour360 feeds three places: the gallery booth's video page, the map booth and the
            // 360 wall. Square360 also backs the 360 YouTube player below, and Parade backs the 2D
            // one.
            YouTubeVideoSO square = Video("Square360", "Gallery/Films/Square360", "https://www.youtube.com/watch?v=ElsaliaSq36", true);
            YouTubeVideoSO harbour = Video("Harbour360", "VrRoom/Harbour360", "https://www.youtube.com/watch?v=ElsaliaHb36", true);
            YouTubeVideoSO parade = Video("Parade", "Gallery/Films/Parade", "https://www.youtube.com/watch?v=ElsaliaPara", false);

            // The coordinator exists before the booths so each booth controller can hold it. Its
            // list is filled only after both builders return, gallery first, then map.
            var coordinator = new GameObject("RoomCoordinator").AddComponent<VrRoom_BoothCoordinator>();
            coordinator.Set("boothObjects", new List<GameObject>
            {
                CreateRoomGallery(coordinator, harbour, square),
                CreateRoomMap(coordinator, harbour, parade)
            });
            CreateWall360(harbour);

            // Autoplay is off: the 360 one would take the player into the video at the start.
            Camera camera = WindowsRig.GetComponentInChildren<Camera>();
            // Both players sit 2 units up at z -19, two units apart on x, and only the second is
            // marked 360.
            CreateYoutubeVR("YoutubeVR2D", new Vector3(-21f, 2f, -19f), parade.YoutubeURL, false, camera);
            CreateYoutubeVR("YoutubeVR360", new Vector3(-23f, 2f, -19f), square.YoutubeURL, true, camera);
        }

        /// <summary>The gallery booth: gallery buttons, a photo page and a page of 360 video items.</summary>
        private static GameObject CreateRoomGallery(VrRoom_BoothCoordinator coordinator, params YouTubeVideoSO[] videos)
        {
            // Placed at (-22, 0, -12), four units along z from the map booth at (-22, 0, -16). The
            // canvas is a child, so it moves with the booth.
            var booth = new GameObject("RoomGallery");
            booth.transform.position = new Vector3(-22f, 0f, -12f);
            var controller = booth.AddComponent<VrRoom_GalleryController>();
            RectTransform canvas = Canvas("RoomGalleryCanvas", booth.transform);
            RectTransform selection = Panel("RoomGallerySelection", canvas);
            RectTransform pause = Panel("RoomPauseHolder", canvas);

            // The photo page holds one image, whose sprite is the Market photo asset's thumbnail.
            VrRoom_Page photos = RoomPage("RoomPhotos", canvas, out RectTransform photoGallery);
            Panel("RoomPhoto", photoGallery).gameObject.AddComponent<Image>().sprite =
                Photo("Market", "Gallery/Streets/Market", "Gallery/Photos/Market").Thumbnail;
            VrRoom_Page videoPage = RoomPage("RoomVideos", canvas, out RectTransform videoGallery);
            // Adds one VrRoom_VideoGalleryPage item per video, in argument order, so harbour then
            // square gives two items. Title and description start empty.
            foreach (YouTubeVideoSO video in videos)
            {
                RectTransform item = Panel("RoomVideoItem", videoGallery);
                item.gameObject.AddComponent<VrRoom_VideoGalleryPage>()
                    .Set("youTubeVideoSO", video)
                    .Set("previewImage", Panel("RoomVideoPreview", item).gameObject.AddComponent<Image>())
                    .Set("titleText", Label("RoomVideoTitle", item, ""))
                    .Set("descriptionText", Label("RoomVideoDescription", item, ""))
                    .Set("playButton", MakeButton("RoomVideoPlayButton", item, "▶"));
            }

            // Two bindings pair each selection button with its page. The exit button sits on the
            // canvas itself, outside any page, and the pause button sits inside its own holder.
            controller.Set("gallerySelectionUI", selection.gameObject)
                .Set("galleryBindings", new List<VrRoom_GalleryController.GalleryButtonBinding>
                {
                    new VrRoom_GalleryController.GalleryButtonBinding { galleryButton = MakeButton("RoomPhotosButton", selection, "Photos"), page = photos },
                    new VrRoom_GalleryController.GalleryButtonBinding { galleryButton = MakeButton("RoomVideosButton", selection, "360°"), page = videoPage }
                })
                .Set("videoExitButton", MakeButton("RoomVideoExitButton", canvas, "×"))
                .Set("pauseButtonHolder", pause.gameObject)
                .Set("pauseButton", MakeButton("RoomPauseButton", pause, "II"))
                .Set("boothCoordinator", coordinator);
            return booth;
        }

        /// <summary>A gallery page: its thumbnail view (one button) and its gallery view, closed as in the prefab.</summary>
        private static VrRoom_Page RoomPage(string prefix, Transform parent, out RectTransform gallery)
        {
            // Page, thumbnail view and gallery view are nested panels. The thumbnail view stays
            // active and the gallery view starts hidden.
            RectTransform page = Panel(prefix + "Page", parent);
            RectTransform thumbnail = Panel(prefix + "Thumbnail", page);
            gallery = Panel(prefix + "Gallery", page);
            gallery.gameObject.SetActive(false);
            // The button's label drops the first four characters of the prefix: "RoomPhotos" shows
            // "Photos" and "RoomVideos" shows "Videos". A prefix shorter than four characters
            // makes Substring throw.
            return page.gameObject.AddComponent<VrRoom_Page>()
                .Set("thumbnailModeRoot", thumbnail.gameObject)
                .Set("galleryModeRoot", gallery.gameObject)
                .Set("thumbnailButton", MakeButton(prefix + "ThumbnailButton", thumbnail, prefix.Substring(4)));
        }

        /// <summary>The map booth: a map button per video, the preview popup with the 2D screen, the 360 exit.</summary>
        private static GameObject CreateRoomMap(VrRoom_BoothCoordinator coordinator, params YouTubeVideoSO[] videos)
        {
            // Same layout as the gallery booth: the controller sits on the booth object and the
            // canvas is its child.
            var booth = new GameObject("RoomMap");
            booth.transform.position = new Vector3(-22f, 0f, -16f);
            var controller = booth.AddComponent<VrRoom_MapGalleryController>();
            RectTransform canvas = Canvas("RoomMapCanvas", booth.transform);
            RectTransform map = Panel("RoomMapSpots", canvas);
            var bindings = new List<VrRoom_MapGalleryController.MapButtonBinding>();
            // Makes one button per video, named from the asset's name. Its buttonBG is the Image
            // that MakeButton put on the same object, so GetComponent finds it.
            foreach (YouTubeVideoSO video in videos)
            {
                Button spot = MakeButton("RoomMap" + video.name + "Button", map, video.name);
                bindings.Add(new VrRoom_MapGalleryController.MapButtonBinding
                    { mapButton = spot, buttonBG = spot.GetComponent<Image>(), videoSO = video });
            }

            // Three state roots: the map spots; the preview popup, which holds the picture, 2D
            // screen, loading image and stop button; and the playing state, which holds only the
            // exit button. The pause button sits on the canvas outside all three.
            RectTransform preview = Panel("RoomMapPreview", canvas);
            RectTransform picture = Panel("RoomMapPreviewPicture", preview);
            RectTransform playing = Panel("RoomMapVideoPlay", canvas);
            controller.Set("mapStateRoot", map.gameObject)
                .Set("previewPopUpRoot", preview.gameObject)
                .Set("vrVideoPlayStateRoot", playing.gameObject)
                .Set("mapButtonBindings", bindings)
                .Set("previewImage", Panel("RoomMapPreviewImage", picture).gameObject.AddComponent<Image>())
                .Set("previewTitleText", Label("RoomMapPreviewTitle", picture, ""))
                .Set("previewPlayButton", MakeButton("RoomMapPlayButton", picture, "▶"))
                .Set("previewImageHolder", picture.gameObject)
                .Set("previewCloseButton", MakeButton("RoomMapCloseButton", preview, "×"))
                .Set("screenObjectHolder", Panel("RoomMapScreen", preview).gameObject)
                .Set("loadingImageObject", Panel("RoomMapLoading", preview).gameObject)
                .Set("stop2DVideoButton", MakeButton("RoomMapStop2DButton", preview, "■"))
                .Set("videoExitButton", MakeButton("RoomMapExitButton", playing, "×"))
                .Set("pauseButton", MakeButton("RoomMapPauseButton", canvas, "II"))
                .Set("boothCoordinator", coordinator);
            return booth;
        }

        /// <summary>The 360 wall: a video page and a photo page, shown one at a time through their CanvasGroups.</summary>
        private static void CreateWall360(YouTubeVideoSO video)
        {
            // The wall stands at (-24, 2, -14), between the two booths on z.
            RectTransform canvas = Canvas("Wall360", null);
            canvas.position = new Vector3(-24f, 2f, -14f);
            var wall = canvas.gameObject.AddComponent<Wall360Controller>();

            RectTransform videoPage = Panel("Wall360VideoPage", canvas);
            RectTransform item = Panel("Wall360VideoThumbnail", videoPage);
            var thumbnail = item.gameObject.AddComponent<Wall360_VideoThumbnailUI>();
            thumbnail.previewImage = Panel("Wall360VideoPreview", item).gameObject.AddComponent<Image>();
            thumbnail.titleText = Label("Wall360VideoThumbnailTitle", item, "");
            thumbnail.descriptionText = Label("Wall360VideoThumbnailDescription", item, "");
            thumbnail.playButton = MakeButton("Wall360PlayButton", item, "▶");
            // The video page has a single thumbnail UI bound to one asset. Its title comes from a
            // localization term rather than fixed text.
            var videos = videoPage.gameObject.AddComponent<Wall360_VideoGalleryPage>();
            videos.canvasGroup = videoPage.gameObject.AddComponent<CanvasGroup>();
            videos.youTubeVideoSO = video;
            videos.videoThumbnailUI = thumbnail;
            videos.titleLocKey = new LocalizedString { mTerm = "Wall360/Videos/Title" };
            videos.titleText = Label("Wall360VideoPageTitle", videoPage, "");

            RectTransform photoPage = Panel("Wall360PhotoPage", canvas);
            var photos = photoPage.gameObject.AddComponent<Wall360_PhotoGalleryPage>();
            photos.canvasGroup = photoPage.gameObject.AddComponent<CanvasGroup>();
            photos.photoSOs = new[]
            {
                Photo("Temple", "Gallery/Streets/Temple", "Gallery/Photos/Temple"),
                Photo("Harbour", "Gallery/Streets/Harbour", "Gallery/Photos/Harbour")
            };
            // One thumbnail UI is built per photo asset in loop order, so list index i matches
            // photoSOs[i]; two photos give two UIs.
            photos.photoThumbnailUIList = new List<Wall360_PhotoThumbnailUI>();
            for (int i = 0; i < photos.photoSOs.Length; i++)
            {
                RectTransform photo = Panel("Wall360Photo", photoPage);
                var ui = photo.gameObject.AddComponent<Wall360_PhotoThumbnailUI>();
                ui.thumbnailImage = Panel("Wall360PhotoImage", photo).gameObject.AddComponent<Image>();
                ui.titleText = Label("Wall360PhotoTitle", photo, "");
                ui.descriptionText = Label("Wall360PhotoDescription", photo, "");
                photos.photoThumbnailUIList.Add(ui);
            }

            photos.titleLocKey = new LocalizedString { mTerm = "Wall360/Photos/Title" };
            photos.titleText = Label("Wall360PhotoPageTitle", photoPage, "");

            // pageList holds the video page at index 0 and the photo page at index 1.
            wall.pageList = new List<Wall360_Page> { videos, photos };
            wall.previousPageButton = MakeButton("Wall360PreviousButton", canvas, "<");
            wall.nextPageButton = MakeButton("Wall360NextButton", canvas, ">");
        }

        /// <summary>A YouTube player object: YoutubeVRController over a child LightShaft player and VideoPlayer.</summary>
        private static void CreateYoutubeVR(string name, Vector3 position, string url, bool is360, Camera camera)
        {
            // The root holds the controller and a canvas with the play button. The child holds the
            // VideoPlayer and the LightShaft player, whose mainCamera is the camera passed in.
            var root = new GameObject(name);
            root.transform.position = position;
            var playerObject = new GameObject(name + "Player");
            playerObject.transform.SetParent(root.transform, false);
            playerObject.AddComponent<VideoPlayer>();
            playerObject.AddComponent<YoutubePlayer>().mainCamera = camera;

            var controller = root.AddComponent<YoutubeVRController>();
            controller.url = url;
            controller.is360 = is360;
            // Every player made here gets autoPlay false; the caller chooses only the url, is360
            // and the camera.
            controller.autoPlay = false;
            controller.playButton = MakeButton(name + "PlayButton", Canvas(name + "Canvas", root.transform), "▶");
        }
    }
}
