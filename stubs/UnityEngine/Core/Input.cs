// Stand-in for Unity's legacy Input manager: keys, mouse and touches are set by the host (Host.SetKey/SetMouse/SetTouches)
// and sampled once per frame, so GetKeyDown/GetKeyUp see the change in the frame after it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
        JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
        JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; }
        public Vector2 position { get; }
        public Vector2 deltaPosition { get; }
        public TouchPhase phase { get; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Host = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Now = new HashSet<KeyCode>(), s_Prev = new HashSet<KeyCode>();
        static Vector3 s_HostMouse, s_Mouse, s_PrevMouse;
        static readonly Touch[] s_Touches = new Touch[0];

        public static bool mousePresent => true;
        public static bool touchSupported => false;
        public static Vector3 mousePosition => s_Mouse;
        public static int touchCount => s_Touches.Length;

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down) s_Host.Add(key);
            else s_Host.Remove(key);
        }

        internal static void SetMouse(Vector3 position, bool button0)
        {
            s_HostMouse = position;
            SetKey(KeyCode.Mouse0, button0);
        }

        internal static void NextFrame()
        {
            s_Prev = s_Now;
            s_Now = new HashSet<KeyCode>(s_Host);
            s_PrevMouse = s_Mouse;
            s_Mouse = s_HostMouse;
        }

        internal static void Reset()
        {
            s_Host.Clear();
            s_Now = new HashSet<KeyCode>();
            s_Prev = new HashSet<KeyCode>();
            s_HostMouse = s_Mouse = s_PrevMouse = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) => s_Now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Now.Contains(key) && !s_Prev.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_Now.Contains(key) && s_Prev.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static Touch GetTouch(int index) => s_Touches[index];
        public static string[] GetJoystickNames() => new string[0];

        public static bool GetButtonUp(string buttonName) => buttonName == "Fire1" && (GetKeyUp(KeyCode.Mouse0) || GetKeyUp(KeyCode.LeftControl));

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return (s_Mouse.x - s_PrevMouse.x) * 0.1f;
                case "Mouse Y": return (s_Mouse.y - s_PrevMouse.y) * 0.1f;
                default: return 0f;
            }
        }
    }
}
