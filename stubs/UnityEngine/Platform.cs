// Plain stand-in for the Unity engine's application, screen, player preferences and input: the host sets and feeds them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation
    {
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; }
        /// <summary>
        /// Always true here. In Unity it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; }

        public static bool isMobilePlatform
        {
            get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; }
        }

        static Application() { ResetState(); }

        // A desktop player at no set frame rate.
        internal static void ResetState()
        {
            platform = RuntimePlatform.WindowsPlayer;
            targetFrameRate = -1;
        }
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
        public static ScreenOrientation orientation { get; set; }

        static Screen() { ResetState(); }

        // A 1280×720 landscape screen.
        internal static void ResetState()
        {
            width = 1280;
            height = 720;
            orientation = ScreenOrientation.LandscapeLeft;
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary and are never written to disk, so they do not
        /// outlast the process as Unity's saved preferences do.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static string GetString(string key)
        {
            return values.TryGetValue(key, out object value) && value is string s ? s : "";
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        internal static void ResetState()
        {
            values.Clear();
        }
    }

    // Mouse buttons are the keys Mouse0..Mouse6. A key or button set down reads as down, and one set up as up, until the end of that frame.
    public static class Input
    {
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static readonly HashSet<string> buttonsHeld = new HashSet<string>();
        static readonly HashSet<string> buttonsDown = new HashSet<string>();
        static readonly HashSet<string> buttonsUp = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static string[] joystickNames = new string[0];

        public static Vector3 mousePosition { get; private set; }
        public static Vector3 acceleration { get; private set; }

        public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool GetButton(string buttonName) { return buttonsHeld.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return buttonsUp.Contains(buttonName); }
        public static string[] GetJoystickNames() { return joystickNames; }

        /// <summary>
        /// Returns exactly the value last set with SetAxis, with no smoothing or dead zone applied.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float value) ? value : 0f;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            Press(keysHeld, keysDown, keysUp, key, down);
        }

        public static void SetMouseButton(int button, bool down)
        {
            SetKey(KeyCode.Mouse0 + button, down);
        }

        public static void SetButton(string buttonName, bool down)
        {
            Press(buttonsHeld, buttonsDown, buttonsUp, buttonName, down);
        }

        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetAcceleration(Vector3 value) { acceleration = value; }
        public static void SetJoystickNames(string[] names) { joystickNames = names; }

        static void Press<T>(HashSet<T> held, HashSet<T> down, HashSet<T> up, T item, bool pressed)
        {
            if (pressed && held.Add(item))
                down.Add(item);
            else if (!pressed && held.Remove(item))
                up.Add(item);
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            keysUp.Clear();
            buttonsDown.Clear();
            buttonsUp.Clear();
        }

        internal static void ResetState()
        {
            keysHeld.Clear();
            buttonsHeld.Clear();
            EndFrame();
            axes.Clear();
            joystickNames = new string[0];
            mousePosition = Vector3.zero;
            acceleration = Vector3.zero;
        }
    }

    public static class RectTransformUtility
    {
        // A null camera is a screen-space overlay: the screen point is the world point. Otherwise the point is taken through the camera onto the rectangle's plane.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            Vector3 p = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            worldPoint = new Vector3(p.x, p.y, rect.position.z);
            // Always reports true. Unity returns false when the screen ray does not hit the
            // rectangle's plane.
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint);
            Vector3 local = rect.InverseTransformPoint(worldPoint);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
