// Stand-in for UnityEngine's Screen, Resolution, QualitySettings, the legacy Input, Gizmos and GUI (Unity engine, not rebuilt): plain state, nothing is shown.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() => width + " x " + height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        public static Resolution currentResolution => new Resolution { width = width, height = height };

        /// <summary>
        /// This list is fixed here, whereas Unity reports the modes the display supports.
        /// </summary>
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1920, height = 1080 }
        };

        /// <summary>
        /// Width and height change at once here, whereas Unity switches resolution after the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, (bool down, int frame)> keys = new Dictionary<KeyCode, (bool, int)>();

        // Outside Unity's names: the example or a test presses and releases keys; the next frame reads them.
        public static void SetKey(KeyCode key, bool down)
        {
            if (GetKey(key) != down)
            {
                keys[key] = (down, Time.frameCount + 1);
            }
        }

        public static bool GetKey(KeyCode key) => keys.TryGetValue(key, out var k) && k.down;
        public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out var k) && k.down && k.frame == Time.frameCount;
    }

    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public sealed class GradientUsageAttribute : PropertyAttribute
    {
        public GradientUsageAttribute(bool hdr)
        {
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AssetBundle : Object
    {
    }
}
