using ELSALIA.GallerySystem;
using HISPlayerAPI;
using LightShaft.Scripts.YoutubeSimplifiedRequest;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The video area (x 15..20, z 15..20): the HISPlayer stream and its manager, the 360 loading,
    /// stop-confirm and fade canvases, a 2D video trigger and the opera pavilion.
    /// </summary>
    public sealed partial class MainScene
    {
        private HisPlayerCentralManager videoManager;

        /// <summary>
        /// Inspector choices the start flags make before the first frame: 360 videos on HISPlayer
        /// instead of YouTube, and the ambient environment loop on the shared stream.
        /// </summary>
        public void SetVideoOptions(bool hisPlayer360, bool environmentLoop)
        {
            if (hisPlayer360)
            {
                Player.video360Backend = PlayerController.Video360Backend.HisPlayer;
            }

            videoManager.Set("enableEnvironmentLoop", environmentLoop);
        }

        private void CreateVideo()
        {
            // Created before the pavilion, so the manager hears Video2DEnded before the pavilion
            // asks for its next video.
            var stream360 = new Material { name = "Stream360" };
            var his = new GameObject("VideoHisPlayer");
            var streams = his.AddComponent<HISPlayerMultiStreamController>();
            streams.multiStreamProperties.Add(new HISPlayerManager.StreamProperties { material = stream360 });
            videoManager = his.AddComponent<HisPlayerCentralManager>()
                .Set("player", streams)
                .Set("playerController", Player)
                .Set("environmentLoopUrl", "https://media.elsalia.local/360/temple-ambience.m3u8")
                .Set("streamMaterial360", stream360)
                .Set("streamMaterial2D", new Material { name = "Stream2D" });

            // The scene's sky, the skies and camera layers of the 360 states, and the quality the
            // YouTube player preloads at.
            var normalSky = new Material { name = "NormalSkybox" };
            RenderSettings.skybox = normalSky;
            Player.normalSkyboxMaterial = normalSky;
            Player.watch360SkyboxMaterial = new Material { name = "Watch360Skybox" };
            Player.videoLoadingSkyboxMaterial = new Material { name = "VideoLoadingSkybox" };
            Player.normalLayer = ~0;
            Player.watch360Layer = 1 << 8;
            Player.youtubePlayer.videoQuality = YoutubeVideoQuality.Uhd2160;

            var spot = new GameObject("VideoSpot");
            spot.transform.position = new Vector3(17.5f, 0f, 15.5f);
            Player.hisPlayer360VideoState.Set("videoTeleportTarget", spot.transform);

            CreateVideoCanvases();
            CreateVideo2DTrigger();
            CreateOperaPavilion();
        }

        private static void CreateVideoCanvases()
        {
            RectTransform loading = Canvas("VideoLoadingCanvas", null);
            loading.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            RectTransform panel = Panel("VideoLoadingPanel", loading);
            Label("VideoLoadingText", panel, "影片載入中… / Loading video…");
            Label("VideoLoadingHint360", panel, "← 360° →").gameObject.AddComponent<Hint360BounceAnimator>();
            panel.gameObject.SetActive(false);
            loading.gameObject.AddComponent<Video360LoadingCanvasListener>().Set("loadingRoot", panel.gameObject);
            loading.gameObject.AddComponent<Video360LoadingCanvasVRFollower>();

            RectTransform confirm = Canvas("VideoConfirmStopCanvas", null);
            RectTransform dialog = Panel("VideoConfirmStopDialog", confirm);
            Label("VideoConfirmStopText", dialog, "再按一次停止影片 / Press again to stop the video");
            dialog.gameObject.SetActive(false);
            confirm.gameObject.AddComponent<ConfirmStopVideo360CanvasListener>().Set("confirmRoot", dialog.gameObject);
        }

        /// <summary>A screen with play and stop buttons for a looping flat video.</summary>
        private static void CreateVideo2DTrigger()
        {
            var clip = new YouTubeVideoSO { name = "Video2DClip" }
                .Set("youtubeURL", "https://media.elsalia.local/2d/temple-festival.mp4")
                .Set("loopPlayback", true);
            RectTransform canvas = Canvas("Video2DCanvas", null);
            canvas.position = new Vector3(15.5f, 0f, 18f);
            var trigger = canvas.gameObject.AddComponent<HisPlayer2DVideoTrigger>().Set("videoSO", clip);
            MakeButton("Video2DPlayButton", canvas, "播放 / Play").onClick.AddListener(trigger.Play);
            MakeButton("Video2DStopButton", canvas, "停止 / Stop").onClick.AddListener(trigger.Stop);
        }

        /// <summary>
        /// A stage with open curtains, two video buttons and the black loading overlay with a
        /// bobbing mark.
        /// </summary>
        private static void CreateOperaPavilion()
        {
            RectTransform canvas = Canvas("OperaCanvas", null);
            canvas.position = new Vector3(18.5f, 0f, 19f);
            RectTransform curtains = Panel("OperaCurtains", canvas);
            var controller = curtains.gameObject.AddComponent<CurtainsController>();
            controller.curtainsLeft = Panel("OperaCurtainLeft", curtains);
            controller.curtainsRight = Panel("OperaCurtainRight", curtains);
            controller.curtainsLeft.localScale = controller.curtainsOpenScale;
            controller.curtainsRight.localScale = controller.curtainsOpenScale;
            Image overlay = Panel("OperaBlackOverlay", canvas).gameObject.AddComponent<Image>();
            Label("OperaLoadingMark", overlay.transform, "▼").gameObject.AddComponent<FloatingIndicatorAnimator>();

            var opera = canvas.gameObject.AddComponent<OperaPavilionController>().Set("blackLoadingOverlay", overlay);
            opera.curtainsController = controller;
            opera.Video_1_Button = MakeButton("OperaVideo1Button", canvas, "第一幕 / Act 1");
            opera.Video_2_Button = MakeButton("OperaVideo2Button", canvas, "第二幕 / Act 2");
            opera.Video_1_Url = "https://media.elsalia.local/opera/act1.mp4";
            opera.Video_2_Url = "https://media.elsalia.local/opera/act2.mp4";
        }
    }
}
