using _NORVALIA.Scripts.Utility;
using ELSALIA.GallerySystem;
using HurricaneVR.Framework.Core.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    public sealed partial class MainScene
    {
        /// <summary>
        /// The VR platform's parts: the rig's body and pointer cameras, the head-locked pause menu, the HVR
        /// input module with the pointer helper, the reset target, a pointer zone and a fade canvas.
        /// </summary>
        private void CreateVR()
        {
            // HurricaneVR's player body, the collider trigger zones see.
            VRRig.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
            HVRUIPointer[] pointers = VRRig.GetComponentsInChildren<HVRUIPointer>(true);
            foreach (HVRUIPointer pointer in pointers)
            {
                // The event camera each pointer raycasts the UI through; it renders nothing.
                pointer.gameObject.AddComponent<Camera>().enabled = false;
            }

            HVRUIPointer left = pointers[0];
            HVRUIPointer right = pointers[1];
            right.gameObject.AddComponent<HVRUIPointerAutoEnableAssist>().Set("pointer", right);

            var eventSystem = new GameObject("VREventSystem");
            eventSystem.AddComponent<EventSystem>();
            var module = eventSystem.AddComponent<HVRInputModule>();
            module.MaxDistance = 3f;
            module.UICanvases.Add(CreateVRPauseMenu());
            new GameObject("VRPointerHelper").AddComponent<HVRUIPointerHelper>().Set("debugMode", true);

            var resetPoint = new GameObject("VRResetPoint");
            resetPoint.transform.position = new Vector3(12f, 0f, -3f);
            Player.Set("vrResetPositionTarget", resetPoint.transform);

            GameObject zone = Zone("VRPointerZone", new Vector3(12f, 0f, 2f), new Vector3(3f, 2f, 3f));
            zone.AddComponent<UIPointerTrigger>().Set("leftPointer", left).Set("rightPointer", right);
        }

        /// <summary>A world-space pause menu kept in front of the headset, under the VR rig.</summary>
        private UnityEngine.Canvas CreateVRPauseMenu()
        {
            RectTransform canvas = Canvas("VRPauseMenuCanvas", VRRig.transform);
            canvas.localScale = Vector3.one * 0.001f;
            var world = canvas.GetComponent<UnityEngine.Canvas>();
            world.renderMode = RenderMode.WorldSpace;
            canvas.gameObject.AddComponent<HardFollowVRCamera>();

            RectTransform root = Panel("VRPauseMenu", canvas);
            root.gameObject.SetActive(false);
            Localized("VRPauseTitle", root, "PauseMenu/Title");
            Localized("VRPauseVolumeLabel", root, "PauseMenu/Volume");
            Slider volume = Panel("VRPauseVolumeSlider", root).gameObject.AddComponent<Slider>();
            Button down = MakeButton("VRPauseVolumeDownButton", root, "-");
            Button up = MakeButton("VRPauseVolumeUpButton", root, "+");
            Button chinese = MakeButton("VRPauseChineseButton", root, "中文");
            Button english = MakeButton("VRPauseEnglishButton", root, "English");
            Button resume = LocalizedButton("VRPauseResumeButton", root, "PauseMenu/Resume");
            Button quit = LocalizedButton("VRPauseQuitButton", root, "PauseMenu/Quit");

            // One column of 400 x 60 rows from the top; a button's label fills it and is named after it.
            for (int i = 0; i < root.childCount; i++)
            {
                var row = (RectTransform)root.GetChild(i);
                row.anchoredPosition = new Vector2(0f, 300f - 70f * i);
                row.sizeDelta = new Vector2(400f, 60f);
                if (row.childCount > 0)
                {
                    row.GetChild(0).name = row.name + "Label";
                    ((RectTransform)row.GetChild(0)).sizeDelta = row.sizeDelta;
                }
            }

            canvas.gameObject.AddComponent<VRPauseMenuListener>()
                .Set("pauseMenuRoot", root.gameObject)
                .Set("resumeButton", resume)
                .Set("quitButton", quit)
                .Set("masterVolumeSlider", volume)
                .Set("volumeDownButton", down)
                .Set("volumeUpButton", up)
                .Set("chineseButton", chinese)
                .Set("englishButton", english)
                .Set("pointerActivator", pointerActivator);
            return world;
        }
    }
}
