// Stand-in for UnityEngine.Input (legacy input): the mouse state, which the host sets (no button
// held and the pointer at zero until it does).
// Also UnityEngine.Cursor: whether the mouse cursor is shown and locked, state only.
namespace UnityEngine
{
    public static class Input
    {
        static readonly bool[] held = new bool[7];

        static Input()
        {
            EngineLoop.ResetHooks += Reset;
        }

        // The pointer's position in screen pixels; the setter is stand-in only.
        public static Vector3 mousePosition { get; set; }

        public static bool GetMouseButton(int button) => held[button];

        // Stand-in only: holds (true) or releases (false) a mouse button (0 is the left one).
        public static void SetMouseButton(int button, bool pressed) => held[button] = pressed;

        static void Reset()
        {
            for (int i = 0; i < held.Length; i++)
                held[i] = false;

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
