// Stand-in for UnityEngine.Input: one pointer (mouse button 0) over an object that the host names, keys pressed for
// one frame, typed text, no touches. The host drives it between frames; EngineHost calls EndFrame after each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Return, Escape, Space, Minus, Equals, A, D, E, Q, S, W, KeypadMinus, KeypadPlus }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(),
            up = new HashSet<KeyCode>(), releasing = new HashSet<KeyCode>();
        static bool button, buttonDown, buttonUp;
        // What the pointer is over (Physics.Raycast and the EventSystem read it) and the text typed this frame.
        internal static GameObject PointerObject;
        internal static string Typed = "";

        static Input()
        {
            EngineHost.PreUpdate += EventSystems.EventSystem.Process;
            EngineHost.OnReset += Clear;
        }

        public static Vector3 mousePosition { get; private set; }
        public static Touch[] touches { get { return new Touch[0]; } }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int b) { return b == 0 && button; }
        public static bool GetMouseButtonDown(int b) { return b == 0 && buttonDown; }
        public static bool GetMouseButtonUp(int b) { return b == 0 && buttonUp; }
        public static float GetAxis(string axisName) { return 0f; }

        // [] The host's side, called between frames
        // Puts the pointer over an object (UI, or 3D that Physics.Raycast then hits) or over nothing (null). The pointer's
        // screen position becomes the object's: a UI object's own x,y, a 3D one's as the main camera sees it.
        public static void SetPointer(GameObject over)
        {
            PointerObject = over;
            if (!over) return;
            Vector3 p = over.transform.position;
            Camera cam = over.transform is RectTransform ? null : Camera.main;
            if (cam) p = cam.WorldToScreenPoint(p);
            mousePosition = new Vector3(p.x, p.y, 0f);
        }
        public static void PointerDown()
        {
            if (!button) button = buttonDown = true;
        }
        public static void PointerUp()
        {
            if (button) { button = false; buttonUp = true; }
        }
        // Down in the next frame, up in the one after.
        public static void PressKey(KeyCode key) { held.Add(key); down.Add(key); releasing.Add(key); }
        // Goes, in the next frame, into the input field being edited.
        public static void TypeText(string text) { Typed += text; }

        internal static void EndFrame()
        {
            buttonDown = buttonUp = false;
            down.Clear();
            up.Clear();
            foreach (KeyCode k in releasing) { held.Remove(k); up.Add(k); }
            releasing.Clear();
            Typed = "";
        }

        static void Clear()
        {
            PointerObject = null;
            mousePosition = Vector3.zero;
            button = false;
            held.Clear();
            releasing.Clear();
            EndFrame();
        }
    }
}
