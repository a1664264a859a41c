// Stand-in for HurricaneVR's UI pointing (HurricaneVR.Framework.Core.UI): the input module and the hand pointers
// hold the references and pointer data the project's helpers read and write; while enabled, the module points
// each active pointer at the UI it hits once a frame, and an inactive one at nothing.
using System.Collections.Generic;
using HurricaneVR.Framework.Shared;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HurricaneVR.Framework.Core.UI
{
    public class HVRInputModule : PointerInputModule
    {
        public static HVRInputModule Instance { get; private set; }

        public float MaxDistance = 5f;
        public List<Canvas> UICanvases = new List<Canvas>();

        static HVRInputModule()
        {
            Engine.Resetting += () => Instance = null;
        }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// For each pointer that has started (its event data is made in Start): an active one raycasts the UICanvases
        /// through the EventSystem from the centre of its camera, an inactive one hits nothing; the first hit within
        /// MaxDistance becomes its current raycast and element (none on a miss) and its line runs from it to the hit.
        /// </summary>
        public override void Process()
        {
            var raycasts = new List<RaycastResult>();
            foreach (HVRUIPointer pointer in FindObjectsOfType<HVRUIPointer>())
            {
                PointerEventData data = pointer.PointerEventData;
                if (data == null)
                {
                    continue;
                }

                raycasts.Clear();
                if (pointer.isActiveAndEnabled)
                {
                    data.position = new Vector2(pointer.Camera.pixelWidth / 2, pointer.Camera.pixelHeight / 2);
                    UICanvases.ForEach(canvas => canvas.worldCamera = pointer.Camera);
                    EventSystem.current.RaycastAll(data, raycasts);
                    UICanvases.ForEach(canvas => canvas.worldCamera = null);
                }

                data.pointerCurrentRaycast = raycasts.Count > 0 && raycasts[0].distance <= MaxDistance ? raycasts[0] : default;
                pointer.CurrentUIElement = data.pointerCurrentRaycast.gameObject;
                if (pointer.CurrentUIElement != null)
                {
                    pointer.Pointer.positionCount = 2;
                    pointer.Pointer.SetPosition(0, pointer.transform.position);
                    pointer.Pointer.SetPosition(1, data.pointerCurrentRaycast.worldPosition);
                }
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }

    public class HVRUIPointer : MonoBehaviour
    {
        public GameObject CurrentUIElement;
        public HVRHandSide HandSide;
        /// <summary>Set in the Inspector, else taken from HVRInputModule.Instance in Start.</summary>
        public HVRInputModule InputModule;

        /// <summary>The Camera on the pointer's GameObject, found in Awake.</summary>
        public Camera Camera { get; private set; }

        /// <summary>The LineRenderer on the pointer's GameObject, found in Awake.</summary>
        public LineRenderer Pointer { get; private set; }

        /// <summary>Created in Start for the current EventSystem.</summary>
        public PointerEventData PointerEventData { get; internal set; }

        private void Awake()
        {
            Camera = GetComponent<Camera>();
            Pointer = GetComponent<LineRenderer>();
        }

        private void Start()
        {
            if (InputModule == null)
            {
                InputModule = HVRInputModule.Instance;
            }

            if (PointerEventData == null)
            {
                PointerEventData = new PointerEventData(EventSystem.current);
            }
        }
    }
}
