// Stand-in for UnityEngine.Input (legacy input): the mouse state; no mouse here, so no button is
// held and the pointer stays at zero.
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

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButton(int button) => held[button];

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
