// Stand-in for Unity's legacy Input manager: keys and mouse are set by the host (Host.SetKey/SetMouse), there are no touches;
// they are sampled once per frame, so GetKeyDown/GetKeyUp see the change in the frame after it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13, Escape = 27, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, Mouse0 = 323,
        JoystickButton0 = 330, JoystickButton14 = 344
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

        /// <summary>
        /// Only Fire1 is known here, mapped to the left mouse button or left Control; Unity reads
        /// buttons from the Input Manager and throws for a name it does not have.
        /// </summary>
        public static bool GetButtonUp(string buttonName) => buttonName == "Fire1" && (GetKeyUp(KeyCode.Mouse0) || GetKeyUp(KeyCode.LeftControl));

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return (s_Mouse.x - s_PrevMouse.x) * 0.1f;
                case "Mouse Y": return (s_Mouse.y - s_PrevMouse.y) * 0.1f;
                // Unknown axes give 0 here; Unity throws an ArgumentException for an axis not set
                // up in the Input Manager.
                default: return 0f;
            }
        }
    }
}
