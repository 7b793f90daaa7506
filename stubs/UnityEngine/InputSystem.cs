// Stand-in for Unity's Input System package: only what the game's scripts call. The devices read
// the one device state that HostInput (the console player) sets each frame; rumble does nothing.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        public static void ResumeHaptics() { }
    }

    public abstract class InputControl { }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        /// <summary>
        /// Reports only 2 or 0, so isPressed holds just on the frame some key went down, while
        /// Unity's anyKey stays pressed as long as any key is held.
        /// </summary>
        public ButtonControl anyKey { get; } = new ButtonControl(() => HostInput.AnyWentDown(false) ? 2 : 0);
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl("Mouse0");
        public ButtonControl rightButton { get; } = new ButtonControl("Mouse1");
        public Vector2Control delta { get; } = new Vector2Control(() => HostInput.MouseDelta);
    }

    public class Gamepad
    {
        // There is no pad until the player first uses one (HostInput.Pad).
        public static Gamepad current { get; internal set; }

        public string displayName => "Gamepad";
        public string layout => "Gamepad";
        public ButtonControl buttonSouth { get; } = Pad("buttonSouth");
        public ButtonControl buttonEast { get; } = Pad("buttonEast");
        public ButtonControl buttonWest { get; } = Pad("buttonWest");
        public ButtonControl buttonNorth { get; } = Pad("buttonNorth");
        public ButtonControl leftShoulder { get; } = Pad("leftShoulder");
        public ButtonControl rightShoulder { get; } = Pad("rightShoulder");
        public ButtonControl leftTrigger { get; } = Pad("leftTrigger");
        public ButtonControl rightTrigger { get; } = Pad("rightTrigger");
        public ButtonControl leftStickButton { get; } = Pad("leftStickButton");
        public ButtonControl rightStickButton { get; } = Pad("rightStickButton");
        public ButtonControl startButton { get; } = Pad("startButton");
        public ButtonControl selectButton { get; } = Pad("selectButton");
        public DpadControl dpad { get; } = new DpadControl();
        public Vector2Control leftStick { get; } = new Vector2Control(() => HostInput.LeftStick);
        public Vector2Control rightStick { get; } = new Vector2Control(() => HostInput.RightStick);

        /// <summary>
        /// Lists only the buttons and d-pad directions; Unity's allControls also holds the sticks
        /// and their child controls.
        /// </summary>
        public InputControl[] allControls => new InputControl[] {
            buttonSouth, buttonEast, buttonWest, buttonNorth, leftShoulder, rightShoulder, leftTrigger,
            rightTrigger, leftStickButton, rightStickButton, startButton, selectButton,
            dpad.up, dpad.down, dpad.left, dpad.right };

        public void SetMotorSpeeds(float low, float high) { }

        internal static ButtonControl Pad(string name) => new ButtonControl("pad." + name);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        // 0 up, 1 held since an earlier frame, 2 went down this frame.
        readonly Func<int> state;
        readonly string id;
        internal ButtonControl(Func<int> state) { this.state = state; }
        internal ButtonControl(string id) { this.id = id; }

        int State => state != null ? state() : HostInput.WentDown(id) ? 2 : HostInput.IsDown(id) ? 1 : 0;
        public bool isPressed => State > 0;
        public bool wasPressedThisFrame => State == 2;
        /// <summary>
        /// Gives only 0 or 1, also for the triggers, which Unity reads as analog values between 0
        /// and 1.
        /// </summary>
        public float ReadValue() => isPressed ? 1f : 0f;
        public float ReadValueFromPreviousFrame() => id != null && HostInput.WasDown(id) ? 1f : 0f;
    }

    public class Vector2Control : InputControl
    {
        readonly Func<Vector2> read;
        internal Vector2Control(Func<Vector2> read) { this.read = read; }
        public Vector2 ReadValue() => read();
    }

    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; } = Gamepad.Pad("dpad.up");
        public ButtonControl down { get; } = Gamepad.Pad("dpad.down");
        public ButtonControl left { get; } = Gamepad.Pad("dpad.left");
        public ButtonControl right { get; } = Gamepad.Pad("dpad.right");

        internal DpadControl() : base(null) { }
        public new Vector2 ReadValue() =>
            new Vector2(right.ReadValue() - left.ReadValue(), up.ReadValue() - down.ReadValue());
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule
    {
        public void AssignDefaultActions() { }
    }
}
