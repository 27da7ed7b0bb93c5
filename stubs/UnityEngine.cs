// Stand-in for the Unity engine, which can't run here: only the members that the plugin calls,
// and what the host's part sets (the key that goes down in a frame, the frame's length).
namespace UnityEngine
{
    /// <summary>
    /// Keys that the settings may name.
    /// </summary>
    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    /// <summary>
    /// Key input of the current frame.
    /// </summary>
    public static class Input
    {
        /// <summary>
        /// The key that goes down in this frame, set by the host.
        /// </summary>
        public static KeyCode keyDown = KeyCode.None;

        public static bool GetKeyDown(KeyCode key)
        {
            return key != KeyCode.None && key == keyDown;
        }
    }

    /// <summary>
    /// Frame timing.
    /// </summary>
    public static class Time
    {
        /// <summary>
        /// Length of the current frame in seconds, set by the host.
        /// </summary>
        public static float deltaTime;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>
    /// A texture that holds its pixels, row by row from the bottom.
    /// </summary>
    public class Texture2D
    {
        private readonly int width;
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color(colors[i].r / 255f, colors[i].g / 255f, colors[i].b / 255f, colors[i].a / 255f);
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[y * width + x];
        }

        /// <summary>
        /// Uploads the pixels to the graphics card, which there is none of here.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public class GameObject
    {
    }

    public struct Vector3
    {
    }

    public class MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// A text input field.
    /// </summary>
    public class InputField
    {
        public string text = "";
    }
}
