// Stand-in for Unity's input, camera and mouse messages (a device): Input.Press, Input.Release and Input.SetAxis
// are the host's part.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { B, E, H, I, N, V, Mouse0 }

    public static class Input
    {
        static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<MonoBehaviour> dragged = new List<MonoBehaviour>();
        static bool mouseWasDown;

        public static Vector3 mousePosition { get; set; }

        /// <summary>Holds a key down from the next frame on; GetKeyDown is true in that frame only.</summary>
        public static void Press(KeyCode key) => held[key] = Engine.frameCount + 1;
        public static void Release(KeyCode key) => held.Remove(key);
        public static void SetAxis(string axis, float value) => axes[axis] = value;

        public static bool GetKey(KeyCode key) => held.ContainsKey(key);
        public static bool GetKeyDown(KeyCode key) => held.TryGetValue(key, out int frame) && frame == Engine.frameCount;
        public static bool GetMouseButton(int button) => button == 0 && GetKey(KeyCode.Mouse0);
        public static float GetAxisRaw(string axis) => axes.TryGetValue(axis, out float v) ? v : 0f;

        internal static void Reset()
        {
            held.Clear();
            axes.Clear();
            dragged.Clear();
            mouseWasDown = false;
            mousePosition = Vector3.zero;
        }

        /// <summary>OnMouseDown to what lies under the mouse when Mouse0 goes down, OnMouseDrag while it stays down, OnMouseUp at the release.</summary>
        internal static void SendMouseMessages()
        {
            bool down = GetMouseButton(0);
            if (down && !mouseWasDown && Camera.main != null)
            {
                Vector2 point = Camera.main.ScreenToWorldPoint(mousePosition);
                dragged.Clear();
                foreach (Collider2D c in Physics2D.Colliders().Where(c => c.Holds(point)))
                    dragged.AddRange(c.gameObject.components.OfType<MonoBehaviour>());
                Send("OnMouseDown");
            }
            else if (down && mouseWasDown) Send("OnMouseDrag");
            else if (!down && mouseWasDown)
            {
                Send("OnMouseUp");
                dragged.Clear();
            }
            mouseWasDown = down;
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour b in dragged.ToList())
                if (!b.destroyed && b.isActiveAndEnabled) Engine.Send(b, message);
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        /// <summary>One screen unit is one world unit, offset by the camera's position.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position + transform.position;
    }
}
