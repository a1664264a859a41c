// Stand-in for HurricaneVR's controller input (HurricaneVR.Framework.ControllerInput): the host presses buttons,
// and in each input phase of the player loop every controller turns them into this frame's button states.
using System.Collections.Generic;
using HurricaneVR.Framework.Shared;
using UnityEngine;
using UnityEngine.InputSystem;

namespace HurricaneVR.Framework.ControllerInput
{
    /// <summary>The controller buttons the host can press with HVRController.SetButton.</summary>
    public enum HVRButtons
    {
        Grip,
        Trigger,
        Primary,
        Secondary,
        Menu
    }

    public abstract class HVRController : MonoBehaviour
    {
        private const int ButtonCount = 5;

        private static readonly List<HVRController> Live = new List<HVRController>();

        public HVRHandSide HandSide;

        public HVRButtonState GripButtonState;
        public HVRButtonState TriggerButtonState;
        public HVRButtonState PrimaryButtonState;
        public HVRButtonState SecondaryButtonState;
        public HVRButtonState MenuButtonState;

        private readonly bool[] held = new bool[ButtonCount];
        private readonly bool[] pressedSinceLastFrame = new bool[ButtonCount];
        private readonly bool[] releasedSinceLastFrame = new bool[ButtonCount];

        static HVRController()
        {
            Engine.InputPhase += UpdateAll;
            Engine.Resetting += Live.Clear;
        }

        /// <summary>
        /// The device: holds a button down or lets it go. The state shows from the next input phase; a press and
        /// release between two frames still shows one frame down.
        /// </summary>
        public void SetButton(HVRButtons button, bool down)
        {
            int i = (int)button;
            if (down && !held[i])
            {
                pressedSinceLastFrame[i] = true;
            }
            else if (!down && held[i])
            {
                releasedSinceLastFrame[i] = true;
            }

            held[i] = down;
        }

        protected virtual void Awake()
        {
            if (!Live.Contains(this))
            {
                Live.Add(this);
            }
        }

        private void OnDestroy()
        {
            Live.Remove(this);
        }

        private static void UpdateAll()
        {
            foreach (HVRController controller in Live.ToArray())
            {
                if (controller == null)
                {
                    Live.Remove(controller);
                    continue;
                }

                controller.UpdateButtons();
            }
        }

        private void UpdateButtons()
        {
            GripButtonState = NextState(HVRButtons.Grip, GripButtonState);
            TriggerButtonState = NextState(HVRButtons.Trigger, TriggerButtonState);
            PrimaryButtonState = NextState(HVRButtons.Primary, PrimaryButtonState);
            SecondaryButtonState = NextState(HVRButtons.Secondary, SecondaryButtonState);
            MenuButtonState = NextState(HVRButtons.Menu, MenuButtonState);
        }

        private HVRButtonState NextState(HVRButtons button, HVRButtonState previous)
        {
            int i = (int)button;
            bool active = held[i];
            // A tap (down and up since the last frame) shows as down for one frame, and a quick re-press as up
            // for one frame, so no edge is lost.
            if (!previous.Active && pressedSinceLastFrame[i])
            {
                active = true;
            }
            else if (previous.Active && releasedSinceLastFrame[i])
            {
                active = false;
            }

            pressedSinceLastFrame[i] = false;
            releasedSinceLastFrame[i] = false;

            return new HVRButtonState
            {
                Active = active,
                JustActivated = active && !previous.Active,
                JustDeactivated = !active && previous.Active
            };
        }
    }

    public class HVRInputSystemController : HVRController
    {
        /// <summary>The generated input actions; created by the first controller to wake.</summary>
        public static HVRInputActions InputActions;

        static HVRInputSystemController()
        {
            Engine.Resetting += () => InputActions = null;
        }

        protected override void Awake()
        {
            base.Awake();
            if (InputActions == null)
            {
                InputActions = new HVRInputActions();
            }
        }
    }

    /// <summary>The input actions wrapper; its HMD map starts enabled.</summary>
    public class HVRInputActions
    {
        private readonly InputActionMap hmdMap;

        public HVRInputActions()
        {
            hmdMap = new InputActionMap("HMD");
            hmdMap.Enable();
        }

        public HMDActions HMD => new HMDActions(this);

        public struct HMDActions
        {
            private readonly HVRInputActions wrapper;

            public HMDActions(HVRInputActions wrapper)
            {
                this.wrapper = wrapper;
            }

            public InputActionMap Get()
            {
                return wrapper.hmdMap;
            }
        }
    }

    public class HVRInputManager : MonoBehaviour
    {
        public static HVRInputManager Instance { get; private set; }

        public HVRController LeftController;
        public HVRController RightController;

        static HVRInputManager()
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
}
