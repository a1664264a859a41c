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

    /// <summary>The one mouse; the host types no mouse clicks, so its left button stays up.</summary>
    public class Mouse : Pointer
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
    }

    public class ButtonControl : InputControl<float>
    {
        internal ButtonControl()
        {
        }

        /// <summary>True in the frame the button went down.</summary>
        public bool wasPressedThisFrame => false;

        public override float ReadValue()
        {
            return 0f;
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
