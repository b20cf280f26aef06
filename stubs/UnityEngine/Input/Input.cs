// Stand-in for UnityEngine.Input (legacy input): the mouse state that the host sets through the
// stand-in-only setters; a button is down (up) in the frame after the host presses (releases) it.
// Also UnityEngine.Cursor: whether the mouse cursor is shown and locked, state only.
namespace UnityEngine
{
    public static class Input
    {
        static readonly bool[] held = new bool[7];
        static readonly int[] downFrame = new int[7];
        static readonly int[] upFrame = new int[7];

        static Input()
        {
            EngineLoop.ResetHooks += Reset;
        }

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => downFrame[button] == Time.frameCount && downFrame[button] != 0;
        public static bool GetMouseButtonUp(int button) => upFrame[button] == Time.frameCount && upFrame[button] != 0;

        // Stand-in only: press or release a mouse button (0 left, 1 right, 2 middle).
        public static void SetMouseButton(int button, bool pressed)
        {
            if (held[button] == pressed)
                return;
            held[button] = pressed;
            if (pressed)
                downFrame[button] = Time.frameCount + 1;
            else
                upFrame[button] = Time.frameCount + 1;
        }

        // Stand-in only: move the mouse, in screen pixels.
        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        static void Reset()
        {
            for (int i = 0; i < held.Length; i++)
            {
                held[i] = false;
                downFrame[i] = upFrame[i] = 0;
            }

            mousePosition = Vector3.zero;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }
}
