// Stand-in for the Input System's devices and controls (UnityEngine.InputSystem): one mouse, pointer at screen centre.
using System;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public abstract class InputDevice : InputControl
    {
    }

    public class Pointer : InputDevice
    {
        /// <summary>Always the centre of the screen.</summary>
        public Vector2Control position { get; } =
            new Vector2Control(() => new Vector2(Screen.width / 2f, Screen.height / 2f));
    }

    /// <summary>
    /// Host: Click() presses the left button in the next frame (wasPressedThisFrame true for that
    /// frame) and releases it in the frame after; clicks made meanwhile follow one per press/release.
    /// </summary>
    public class Mouse : Pointer
    {
        private int pendingClicks;

        static Mouse()
        {
            Engine.InputPhase += () => current.Tick();
            Engine.Resetting += () => current = new Mouse();
        }

        public static Mouse current { get; private set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();

        public void Click()
        {
            pendingClicks++;
        }

        private void Tick()
        {
            if (leftButton.pressed)
            {
                leftButton.pressed = false;
                leftButton.wasPressedThisFrame = false;
            }
            else if (pendingClicks > 0)
            {
                pendingClicks--;
                leftButton.pressed = true;
                leftButton.wasPressedThisFrame = true;
            }
        }
    }

    public class ButtonControl : InputControl<float>
    {
        internal bool pressed;

        internal ButtonControl()
        {
        }

        /// <summary>True in the frame the button went down.</summary>
        public bool wasPressedThisFrame { get; internal set; }

        public override float ReadValue()
        {
            return pressed ? 1f : 0f;
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        private readonly Func<Vector2> read;

        internal Vector2Control(Func<Vector2> read)
        {
            this.read = read;
        }

        public override Vector2 ReadValue()
        {
            return read();
        }
    }
}
