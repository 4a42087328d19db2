// Stand-in for Unity's engine (UnityEngine): Input, holding the touches and mouse state that the host sets each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Ended, Canceled }

    public enum KeyCode { Return = 13, Escape = 27, KeypadEnter = 271 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static List<Touch> current = new List<Touch>(), previous = new List<Touch>();
        static bool mouseDown, mouseWasDown;
        static Vector3 mouse;

        /// <summary>Adds a touch for this frame; its finger id is its index, its delta the move since that finger's last frame.</summary>
        public static void SetTouch(Vector2 pos, TouchPhase phase)
        {
            int id = current.Count;
            Touch last = previous.FirstOrDefault(t => t.fingerId == id);
            Vector2 delta = id < previous.Count && phase != TouchPhase.Began ? pos - last.position : Vector2.zero;
            current.Add(new Touch { fingerId = id, position = pos, deltaPosition = delta, phase = phase });
        }

        public static void ClearTouches() { current.Clear(); }

        public static void SetMouse(Vector3 pos, bool down)
        {
            mouse = pos;
            mouseDown = down;
        }

        internal static void EndFrame()
        {
            previous = current.ToList();
            mouseWasDown = mouseDown;
        }

        public static int touchCount { get { return current.Count; } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static Vector3 mousePosition { get { return mouse; } }
        /// <summary>
        /// Only the left button (0) can ever read as pressed in this stub; Unity also reports
        /// buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown && !mouseWasDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !mouseDown && mouseWasDown; }
        /// <summary>
        /// Keys never register in this stub, and GetAxis gives 0 for any name, where Unity throws
        /// for an undefined axis.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
    }
}
