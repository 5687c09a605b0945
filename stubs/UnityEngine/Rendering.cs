// Plain stand-in for the Unity engine's rendering, camera, canvas, particle, texture and audio types: they hold their state and draw or play nothing.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Renderer : Component
    {
        Material mat;
        bool ownsMaterial;
        bool visible;

        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        // Reading gives this renderer its own copy of a shared material, as the engine does.
        public Material material
        {
            get
            {
                if (!ownsMaterial)
                {
                    mat = mat == null ? new Material() : new Material(mat);
                    ownsMaterial = true;
                }
                return mat;
            }
            set
            {
                mat = value;
                ownsMaterial = false;
            }
        }

        /// <summary>
        /// With no override this gives a zero-size box at the object's position, while Unity's
        /// Renderer.bounds is the world-space box around what the renderer draws.
        /// </summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        /// <summary>
        /// Visibility is judged only against Camera.main, by whether the bounds' viewport box
        /// overlaps the 0 to 1 viewport square; Unity counts a renderer visible while any camera, a
        /// Scene view camera included, renders it.
        /// </summary>
        internal static void UpdateVisibility()
        {
            Camera cam = Camera.main;
            foreach (GameObject go in GameObject.SceneObjects().ToArray())
            {
                foreach (Renderer r in go.GetComponents<Renderer>())
                {
                    bool now = cam != null && r.enabled && go.activeInHierarchy && cam.Overlaps(r.bounds);
                    if (now == r.visible)
                        continue;
                    r.visible = now;
                    go.SendMessageToAll(now ? "OnBecameVisible" : "OnBecameInvisible", null);
                }
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                    return base.bounds;
                Bounds local = sprite.bounds;
                return Bounds.Enclosing(Bounds.Corners(local.min, local.max).Select(p => transform.TransformPoint(p)));
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get { return positions.Length; }
            set
            {
                var next = new Vector3[value];
                System.Array.Copy(positions, next, System.Math.Min(value, positions.Length));
                positions = next;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        /// <summary>
        /// The box holds only the points themselves, so line width adds nothing, unlike Unity,
        /// whose line bounds include the width.
        /// </summary>
        public override Bounds bounds
        {
            get { return positions.Length == 0 ? base.bounds : Bounds.Enclosing(positions); }
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float time { get; set; } = 5f;
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }

        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            shader = source.shader;
            mainTexture = source.mainTexture;
            vectors = new Dictionary<string, Vector4>(source.vectors);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color
        {
            get { return colors.TryGetValue("_Color", out Color c) ? c : Color.white; }
            set { colors["_Color"] = value; }
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public Color GetColor(string name)
        {
            return colors.TryGetValue(name, out Color c) ? c : Color.clear;
        }

        public void SetVector(string name, Vector4 value)
        {
            vectors[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            return vectors.TryGetValue(name, out Vector4 v) ? v : new Vector4(0, 0, 0, 0);
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, while Unity returns null when no shader of that name
        /// exists.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = Color.black;
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.SceneObjects())
                {
                    if (!go.CompareTag("MainCamera"))
                        continue;
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.isActiveAndEnabled)
                        return cam;
                }
                return null;
            }
        }

        float PixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

        static Vector3 RotateZ(Vector3 v, float degrees)
        {
            float a = degrees * (float)System.Math.PI / 180f;
            float c = (float)System.Math.Cos(a), s = (float)System.Math.Sin(a);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }

        /// <summary>
        /// Only orthographic projection and rotation about z are modelled, over the whole screen;
        /// perspective, the camera's x and y rotation and its viewport rect, all of which Unity
        /// applies, are ignored.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = RotateZ(position - transform.position, -transform.eulerAngles.z);
            return new Vector3(Screen.width / 2f + local.x * PixelsPerUnit, Screen.height / 2f + local.y * PixelsPerUnit, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 local = new Vector3((position.x - Screen.width / 2f) / PixelsPerUnit, (position.y - Screen.height / 2f) / PixelsPerUnit, position.z);
            return transform.position + RotateZ(local, transform.eulerAngles.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = WorldToScreenPoint(position);
            return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
        }

        internal bool Overlaps(Bounds b)
        {
            Bounds v = Bounds.Enclosing(Bounds.Corners(b.min, b.max).Select(p => WorldToViewportPoint(p)));
            return v.max.x >= 0 && v.min.x <= 1 && v.max.y >= 0 && v.min.y <= 1;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public sealed class ParticleSystem : Component
    {
        // Starts playing, as a system set to play on awake does.
        bool playing = true;
        bool emissionEnabled = true;
        float rate = 10f;
        Color startColor = Color.white;

        public bool isPlaying { get { return playing; } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public MainModule main { get { return new MainModule(this); } }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return new MinMaxCurve(system.rate); }
                set { system.rate = value.constant; }
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get { return new MinMaxGradient(system.startColor); }
                set { system.startColor = value.color; }
            }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0);
                var center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                name = texture.name,
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };
        }

        /// <summary>
        /// extrude and meshType are ignored here; in Unity they shape the mesh generated for the
        /// sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot, pixelsPerUnit);
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    // Without pixel data every pixel reads white.
    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        /// <summary>
        /// Coordinates are always clamped, whatever wrapMode is set to; Unity clamps or repeats
        /// them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            if (pixels == null)
                return Color.white;
            x = System.Math.Clamp(x, 0, width - 1);
            y = System.Math.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            if (pixels == null)
            {
                pixels = new Color[width * height];
                System.Array.Fill(pixels, Color.white);
            }
            pixels[y * width + x] = color;
        }

        /// <summary>
        /// Does nothing, since the pixels are already readable; in Unity this uploads changed
        /// pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Data shorter than width*height*4 bytes fills only the pixels it covers and leaves the
        /// rest unset; Unity throws when too little data is given.
        /// </summary>
        public void LoadRawTextureData(byte[] data)
        {
            pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length && i * 4 + 3 < data.Length; i++)
                pixels[i] = new Color(data[i * 4] / 255f, data[i * 4 + 1] / 255f, data[i * 4 + 2] / 255f, data[i * 4 + 3] / 255f);
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; private set; }
        public string text { get; private set; }

        public TextAsset(string text)
        {
            this.text = text;
            bytes = System.Text.Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
            text = new StreamReader(new MemoryStream(bytes)).ReadToEnd();
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    // Plays nothing: a source counts as playing from Play until Stop, or until its clip's length has passed when not looping.
    public sealed class AudioSource : Behaviour
    {
        bool playing;
        float startTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;

        public bool isPlaying
        {
            get { return playing && clip != null && (loop || Time.time - startTime < clip.length); }
        }

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }

        // A null clip plays nothing and leaves the sound that is playing.
        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            // Unity's PlayOneShot plays over the current sound without changing clip or loop,
            // whereas this replaces the clip, turns looping off and restarts playback.
            clip = oneShot;
            loop = false;
            Play();
        }
    }
}
