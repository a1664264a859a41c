// Stand-in for HurricaneVR's UI pointing (HurricaneVR.Framework.Core.UI): the input module and the hand pointers
// hold the references and pointer data the project's helpers read and write.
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
