/*
 * Builds the whole scene and keeps handles to its central objects. Build wraps Create between
 * Engine.BeginSceneLoad and EndSceneLoad. Create makes the platform manager, the floor, both rigs
 * and the player, wires the manager, then calls each area's builder in a fixed order. Order
 * matters because builders share state: CreateVRRig sets VRRig, the hand controllers and
 * pointerActivator, CreatePlayer reads components off both rigs, and later builders read Player,
 * the rigs and pointerActivator. The static helpers at the end make every UI object as a
 * RectTransform panel, with canvases, labels and buttons layered on it.
 */
using System.Collections.Generic;
using ELSALIA.GallerySystem;
using ELSALIA.Platform;
using HurricaneVR.Framework.ControllerInput;
using HurricaneVR.Framework.Core.Grabbers;
using HurricaneVR.Framework.Core.Player;
using HurricaneVR.Framework.Core.UI;
using HurricaneVR.Framework.Shared;
using I2.Loc;
using LightShaft.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// What the Unity scene holds for the game's jobs: the objects, their components, the references
    /// the Inspector sets and the content. Names of objects are what the typed commands take.
    /// </summary>
    public sealed partial class MainScene
    {
        /// <summary>
        /// Set once during Create and kept for callers after Build returns.
        /// </summary>
        public PlatformManager Platform { get; private set; }
        public PlayerController Player { get; private set; }
        public GameObject WindowsRig { get; private set; }
        public GameObject VRRig { get; private set; }
        public PlayerInput WindowsInput { get; private set; }
        public HVRController LeftController { get; private set; }
        public HVRController RightController { get; private set; }

        /// <summary>
        /// Assigned in CreateVRRig. The intro canvas and the VR pause menu hand it on, so both must
        /// be built after the VR rig or they receive null.
        /// </summary>
        private UIPointerDirectActivator pointerActivator;

        /// <summary>Loads the scene: every object is created, then woken as Unity does on load.</summary>
        public static MainScene Build(bool vr = false)
        {
            var scene = new MainScene();
            // The finally block makes EndSceneLoad run even when Create throws; the exception then
            // leaves Build and no scene is returned.
            Engine.BeginSceneLoad();
            try
            {
                scene.Create(vr);
            }
            finally
            {
                Engine.EndSceneLoad();
            }

            return scene;
        }

        private void Create(bool vr)
        {
            // The platform manager wakes first, so it picks the rig before the rigs' scripts wake.
            Platform = new GameObject("PlatformManager").AddComponent<PlatformManager>();

            // A 60 x 1 x 60 box centred at y -0.5, so its top face is at y 0 and it covers x and z
            // from -30 to 30.
            var floor = new GameObject("Floor").AddComponent<BoxCollider>();
            floor.size = new Vector3(60f, 1f, 60f);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);

            // Both rigs are always built; the vr flag passed to the platform manager below decides
            // between them.
            Camera windowsCamera = CreateWindowsRig();
            Camera vrCamera = CreateVRRig();

            // Must follow both rigs, because CreatePlayer reads WindowsPlayerController,
            // HVRPlayerController and HVRTeleporter from them. The Windows controller then gets
            // the player back, so each refers to the other.
            Player = CreatePlayer();
            WindowsRig.GetComponent<WindowsPlayerController>().Set("playerController", Player);

            // autoDetect is on only when vr is false, and platformType names VR or Windows from
            // the same flag. Each rig object is passed as its own input provider, and both
            // extra-object lists are empty.
            Platform.Set("autoDetect", !vr)
                .Set("platformType", vr ? PlatformType.VR : PlatformType.Windows)
                .Set("windowsRig", WindowsRig)
                .Set("vrRig", VRRig)
                .Set("windowsInputProvider", WindowsRig)
                .Set("vrInputProvider", VRRig)
                .Set("windowsCamera", windowsCamera)
                .Set("vrCamera", vrCamera)
                .Set("vrPlayerController", VRRig.GetComponent<HVRPlayerController>())
                .Set("windowsOtherGameObjects", new List<GameObject>())
                .Set("vrOtherGameObjects", new List<GameObject>());

            // Area builders run after the player and rigs exist. CreateVideo sets videoManager,
            // which SetVideoOptions later uses, and CreateVR and CreateVrRoom read the rigs.
            CreateIntroCanvas();
            CreatePauseMenu();
            CreateDebugOverlay();
            CreateNetworkWarning();
            CreateLanguageZone();
            CreateFadeCanvas();
            CreateInfoArea();
            CreateRobot();
            CreateGallery();
            CreateDivination();
            CreateVideo();
            CreateVR();
            CreateVrRoom();
            CreateMapBooths();
            CreateMediaTool();
        }

        private Camera CreateWindowsRig()
        {
            // Tagged Player like the VR rig; the CharacterController centre sits 1 unit up.
            WindowsRig = new GameObject("WindowsRig") { tag = "Player" };
            var body = WindowsRig.AddComponent<CharacterController>();
            body.center = new Vector3(0f, 1f, 0f);
            WindowsRig.AddComponent<WindowsInputProvider>();
            var controller = WindowsRig.AddComponent<WindowsPlayerController>();
            // Read back rather than added: nothing in this method adds a PlayerInput itself.
            WindowsInput = WindowsRig.GetComponent<PlayerInput>();

            // The camera root sits 1.6 units above the rig's origin and the camera is its child at
            // zero offset, so the camera ends up at that height.
            var cameraRoot = new GameObject("PlayerCameraRoot");
            cameraRoot.transform.SetParent(WindowsRig.transform, false);
            cameraRoot.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            var cameraObject = new GameObject("MainCamera") { tag = "MainCamera" };
            cameraObject.transform.SetParent(cameraRoot.transform, false);
            var camera = cameraObject.AddComponent<Camera>();

            // The camera is a child of the Cinemachine target, so it always follows its pitch; the
            // fallback for cameras that do not follow the target would pitch it twice.
            controller.Set("playerCamera", camera)
                .Set("applyDirectPitchToMainCameraWhenMovementDisabled", false);
            controller.CinemachineCameraTarget = cameraRoot;
            return camera;
        }

        private Camera CreateVRRig()
        {
            VRRig = new GameObject("VRRig") { tag = "Player" };
            var rig = VRRig.AddComponent<HVRPlayerController>();
            // The headset camera sits 1.6 units up, as on the Windows rig, and the rig's Camera
            // field points at its transform.
            var cameraObject = new GameObject("VRCamera") { tag = "MainCamera" };
            cameraObject.transform.SetParent(VRRig.transform, false);
            cameraObject.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            var camera = cameraObject.AddComponent<Camera>();
            rig.Camera = cameraObject.transform;

            // Each call returns the hand's controller and hands back its UI pointer, which the
            // activator below receives.
            LeftController = CreateHand(rig, HVRHandSide.Left, out HVRUIPointer leftPointer);
            RightController = CreateHand(rig, HVRHandSide.Right, out HVRUIPointer rightPointer);

            var inputManager = VRRig.AddComponent<HVRInputManager>();
            inputManager.LeftController = LeftController;
            inputManager.RightController = RightController;
            VRRig.AddComponent<VRInputProvider>().Set("vrCamera", camera);
            VRRig.AddComponent<HVRTeleporter>();

            // A child object of the rig holds the activator with both hands' pointers; the field
            // kept here is what other builders pass on.
            var pointers = new GameObject("UIPointers");
            pointers.transform.SetParent(VRRig.transform, false);
            pointerActivator = pointers.AddComponent<UIPointerDirectActivator>()
                .Set("leftPointer", leftPointer)
                .Set("rightPointer", rightPointer);
            return camera;
        }

        /// <summary>
        /// Builds a controller object under the rig and a hand under that, named from the side, as
        /// "LeftController" and "LeftHand". Left sits at x -0.25 and any other side at +0.25, both
        /// 1.1 up and 0.3 forward.
        /// </summary>
        private static HVRController CreateHand(HVRPlayerController rig, HVRHandSide side, out HVRUIPointer pointer)
        {
            var controllerObject = new GameObject(side + "Controller");
            controllerObject.transform.SetParent(rig.transform, false);
            controllerObject.transform.localPosition = new Vector3(side == HVRHandSide.Left ? -0.25f : 0.25f, 1.1f, 0.3f);
            var controller = controllerObject.AddComponent<HVRInputSystemController>();
            controller.HandSide = side;

            var handObject = new GameObject(side + "Hand");
            handObject.transform.SetParent(controllerObject.transform, false);
            var hand = handObject.AddComponent<HVRHandGrabber>();
            handObject.AddComponent<LineRenderer>();
            // The pointer shares the hand object with its LineRenderer and starts disabled.
            pointer = handObject.AddComponent<HVRUIPointer>();
            pointer.HandSide = side;
            pointer.enabled = false;

            // Any side other than Left fills the right-hand slots.
            if (side == HVRHandSide.Left)
            {
                rig.LeftControllerTransform = controllerObject.transform;
                rig.LeftHand = hand;
            }
            else
            {
                rig.RightControllerTransform = controllerObject.transform;
                rig.RightHand = hand;
            }

            return controller;
        }

        private PlayerController CreatePlayer()
        {
            var playerObject = new GameObject("Player");
            // The ambience clip is 44100 x 60 samples at 44100 Hz, which is 60 seconds of stereo,
            // created without streaming.
            var audio = playerObject.AddComponent<AudioSource>();
            var ambience = playerObject.AddComponent<EnvironmentAudioController>();
            ambience.Set("audioSource", audio)
                .Set("clips", new List<AudioClip> { AudioClip.Create("Ambience", 44100 * 60, 2, 44100, false) });

            // Every state the player switches between is a separate component on the player's own
            // object.
            var player = playerObject.AddComponent<PlayerController>();
            player.environmentAudioController = ambience;
            player.windowsPlayerController = WindowsRig.GetComponent<WindowsPlayerController>();
            player.hvrPlayerController = VRRig.GetComponent<HVRPlayerController>();
            player.hvrTeleporter = VRRig.GetComponent<HVRTeleporter>();
            player.introState = playerObject.AddComponent<IntroState>();
            player.normalState = playerObject.AddComponent<NormalState>();
            player.waitForSelectLanguageState = playerObject.AddComponent<WaitForSelectLanguageState>();
            player.player360VideoState = playerObject.AddComponent<Player360VideoState>();
            player.hisPlayer360VideoState = playerObject.AddComponent<HisPlayer360VideoState>();
            player.divinationState = playerObject.AddComponent<DivinationState>();
            player.windowPauseState = playerObject.AddComponent<WindowPauseState>();

            // The YouTube canvas and the YouTube player both start inactive.
            player.youtubePlayerCanvas = Canvas("YoutubePlayerCanvas", null).gameObject;
            player.youtubePlayerCanvas.SetActive(false);
            player.youtubePlayer = new GameObject("YoutubePlayer").AddComponent<YoutubePlayer>();
            player.youtubePlayer.gameObject.SetActive(false);
            return player;
        }

        private void CreateIntroCanvas()
        {
            // The intro root starts hidden with three panels under it: credits, language choice
            // and intro text.
            RectTransform canvas = Canvas("IntroCanvas", null);
            RectTransform root = Panel("IntroUI", canvas);
            root.gameObject.SetActive(false);

            RectTransform credit = Panel("CreditPanel", root);
            Label("CreditText", credit, "ELSALIA - Credits");

            RectTransform language = Panel("LanguagePanel", root);
            Label("LanguageTitle", language, "請選擇語言 / Choose your language");
            Button chinese = MakeButton("ChineseButton", language, "中文");
            Button english = MakeButton("EnglishButton", language, "English");

            RectTransform intro = Panel("IntroPanel", root);
            GameObject introChinese = Label("IntroText_Chinese", intro, "歡迎來到 ELSALIA。按下按鍵開始參觀。").gameObject;
            GameObject introEnglish = Label("IntroText_English", intro, "Welcome to ELSALIA. Press the button to begin.").gameObject;

            var listener = canvas.gameObject.AddComponent<IntroStateUIListener>();
            listener.chineseButton = chinese;
            listener.englishButton = english;
            // Each LanguageObjectGroup ties an I2 language name to the intro text written in that
            // language.
            listener.Set("rootObject", root.gameObject)
                .Set("creditUIRoot", credit.gameObject)
                .Set("languageSelectionUIRoot", language.gameObject)
                .Set("introUIRoot", intro.gameObject)
                .Set("languageObjectGroups", new List<LanguageObjectGroup>
                {
                    new LanguageObjectGroup { i2Language = "Chinese", objects = new List<GameObject> { introChinese } },
                    new LanguageObjectGroup { i2Language = "English", objects = new List<GameObject> { introEnglish } }
                });

            canvas.gameObject.AddComponent<IntroStateUIPointerListener>().Set("pointerActivator", pointerActivator);
        }

        private static void CreatePauseMenu()
        {
            // Same pattern as the VR pause menu plus a mouse-sensitivity slider; the root starts
            // hidden and the listener gets every control.
            RectTransform canvas = Canvas("PauseMenuCanvas", null);
            RectTransform root = Panel("PauseMenu", canvas);
            root.gameObject.SetActive(false);
            Localized("PauseTitle", root, "PauseMenu/Title");
            Localized("VolumeLabel", root, "PauseMenu/Volume");
            Slider volume = Panel("VolumeSlider", root).gameObject.AddComponent<Slider>();
            Localized("SensitivityLabel", root, "PauseMenu/MouseSensitivity");
            Slider sensitivity = Panel("SensitivitySlider", root).gameObject.AddComponent<Slider>();
            Button chinese = MakeButton("PauseChineseButton", root, "中文");
            Button english = MakeButton("PauseEnglishButton", root, "English");
            Button resume = LocalizedButton("ResumeButton", root, "PauseMenu/Resume");
            Button quit = LocalizedButton("QuitButton", root, "PauseMenu/Quit");

            var menu = canvas.gameObject.AddComponent<WindowPauseMenuListener>();
            menu.chineseButton = chinese;
            menu.englishButton = english;
            menu.Set("pauseMenuRoot", root.gameObject)
                .Set("resumeButton", resume)
                .Set("quitButton", quit)
                .Set("masterVolumeSlider", volume)
                .Set("mouseSensitivitySlider", sensitivity);
        }

        private static void CreateDebugOverlay()
        {
            RectTransform canvas = Canvas("DebugCanvas", null);
            // The FPS text is a TextMeshProUGUI on a panel of the debug canvas, handed to a
            // separate frame-rate controller object.
            var fps = Panel("FpsText", canvas).gameObject.AddComponent<TextMeshProUGUI>();
            new GameObject("DebugFrameRate").AddComponent<DebugFrameRateController>().Set("debugFpsText", fps);
        }

        private static void CreateNetworkWarning()
        {
            RectTransform canvas = Canvas("NetworkWarningCanvas", null);
            // The warning label starts hidden, and its listener gets the label's object as the
            // root it controls.
            Text warning = Localized("NetworkWarning", canvas, "Network/Lost");
            warning.gameObject.SetActive(false);
            canvas.gameObject.AddComponent<NetworkWarningCanvasListener>().Set("warningRoot", warning.gameObject);
        }

        /// <summary>
        /// A trigger zone that asks for a language again, with a kiosk of language buttons in it.
        /// </summary>
        private static void CreateLanguageZone()
        {
            // A 3 x 2 x 3 trigger at (0, 0, 8), with the kiosk canvas as its child.
            GameObject zone = Zone("LanguageZone", new Vector3(0f, 0f, 8f), new Vector3(3f, 2f, 3f));
            zone.AddComponent<LanguageSelectionTrigger>();

            RectTransform kiosk = Canvas("LanguageKiosk", zone.transform);
            Localized("KioskTitle", kiosk, "LanguageKiosk/Title");
            // Reuses the intro listener with only its two language buttons set; none of its panel
            // roots are assigned here.
            var listener = kiosk.gameObject.AddComponent<IntroStateUIListener>();
            listener.chineseButton = MakeButton("KioskChineseButton", kiosk, "中文");
            listener.englishButton = MakeButton("KioskEnglishButton", kiosk, "English");
        }

        /// <summary>The black screen that every area's fades (360 videos, VR reset, divination) tween.</summary>
        private static void CreateFadeCanvas()
        {
            RectTransform fade = Canvas("FadeCanvas", null);
            // Alpha 0 and blocksRaycasts false leave the canvas invisible and let clicks through
            // until a fade raises it. The child panel stays fully opaque black.
            var group = fade.gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            group.blocksRaycasts = false;
            Panel("FadeBlack", fade).gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 1f);
            fade.gameObject.AddComponent<FadeCanvasController>().canvasGroup = group;
        }

        /// <summary>A box collider standing on the floor at the given point; a trigger unless told otherwise.</summary>
        private static GameObject Zone(string name, Vector3 position, Vector3 size, bool trigger = true)
        {
            // The box centre is raised 1 unit, so a size of height 2 spans y 0 to 2 above the
            // given point, while a height of 4 would span -1 to 3.
            var zone = new GameObject(name);
            zone.transform.position = position;
            var box = zone.AddComponent<BoxCollider>();
            box.isTrigger = trigger;
            box.center = new Vector3(0f, 1f, 0f);
            box.size = size;
            return zone;
        }

        /// <summary>
        /// The text starts empty, and the Localize component carries the term.
        /// </summary>
        private static Text Localized(string name, Transform parent, string term)
        {
            Text label = Label(name, parent, "");
            label.gameObject.AddComponent<Localize>().mTerm = term;
            return label;
        }

        /// <summary>
        /// A panel with a Canvas added; a null parent leaves it at the scene root.
        /// </summary>
        private static RectTransform Canvas(string name, Transform parent)
        {
            RectTransform rect = Panel(name, parent);
            rect.gameObject.AddComponent<Canvas>();
            return rect;
        }

        private static RectTransform Panel(string name, Transform parent)
        {
            // Creating the object with a RectTransform makes the cast below valid. SetParent with
            // false keeps the local position, rotation and scale as they are.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        private static Text Label(string name, Transform parent, string text)
        {
            var label = Panel(name, parent).gameObject.AddComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// The Image goes on before the Button. The label, named "Text", is the object's first
        /// child, which LocalizedButton and the VR pause layout rely on.
        /// </summary>
        private static Button MakeButton(string name, Transform parent, string text)
        {
            RectTransform rect = Panel(name, parent);
            rect.gameObject.AddComponent<Image>();
            Label("Text", rect, text);
            return rect.gameObject.AddComponent<Button>();
        }

        /// <summary>A button whose label shows the term in the current language.</summary>
        private static Button LocalizedButton(string name, Transform parent, string term)
        {
            Button button = MakeButton(name, parent, "");
            // Child 0 is the label MakeButton made, left empty for the Localize term to fill.
            button.transform.GetChild(0).gameObject.AddComponent<Localize>().mTerm = term;
            return button;
        }
    }
}
