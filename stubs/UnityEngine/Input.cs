// Stand-in for Unity's legacy Input, KeyCode, Cursor and Screen: only what the game's scripts call.
// Every value comes from the one device state that HostInput (the console player) sets each frame.
namespace UnityEngine
{
    public enum KeyCode
    {
        None, A, C, D, E, F, G, R, S, W, Z,
        Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, Escape, Return, KeypadEnter, Space, LeftControl, LeftShift,
        UpArrow, DownArrow, LeftArrow, RightArrow, Mouse0, Mouse1
    }

    public static class Input
    {
        // Unity's input manager scales raw mouse counts by 0.1 for the "Mouse X/Y" axes.
        const float MouseAxisScale = 0.1f;

        public static bool GetKey(KeyCode key) => HostInput.IsDown(key.ToString());
        public static bool GetKeyDown(KeyCode key) => HostInput.WentDown(key.ToString());
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool anyKeyDown => HostInput.AnyWentDown(true);
        public static Vector2 mouseScrollDelta => new Vector2(0f, HostInput.ScrollDelta);

        public static float GetAxisRaw(string axis)
        {
            switch (axis)
            {
                case "Mouse X": return HostInput.MouseDelta.x * MouseAxisScale;
                case "Mouse Y": return HostInput.MouseDelta.y * MouseAxisScale;
                case "Mouse ScrollWheel": return HostInput.ScrollDelta * MouseAxisScale;
                default: throw new System.ArgumentException("Input Axis " + axis + " is not setup.");
            }
        }

        public static float GetAxis(string axis) => GetAxisRaw(axis);
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
