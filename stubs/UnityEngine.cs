// Stand-in for the Unity engine: scene objects, the player loop, input, PlayerPrefs, textures and WWW.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using SkiaSharp;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // The screen: each visible change prints one line "name: value".
        protected void Show<T>(ref T field, T value, string what = "")
        {
            if (!Equals(field, value)) Console.WriteLine($"{name}{what}: {value}");
            field = value;
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        bool active = true;

        /// <summary>
        /// Every new object starts with a RectTransform here, where Unity gives a plain Transform
        /// to an object made with new GameObject.
        /// </summary>
        public GameObject(string name) { this.name = name; AddComponent<RectTransform>(); }
        public bool activeSelf => active;
        public Transform transform => GetComponent<Transform>();
        public void SetActive(bool value) => Show(ref active, value, " active");
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.name = name;
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) PlayerLoop.behaviours.Add(b);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled { get => on; set => Show(ref on, value, " enabled"); }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        /// <summary>
        /// Runs the coroutine to its first yield at once, as Unity does, but returns nothing, where
        /// Unity returns a Coroutine handle.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Step(new PlayerLoop.Routine { e = routine });
    }

    public class Transform : Component
    {
        Vector3 place, scale = new Vector3(1, 1, 1);
        public Vector3 position { get => place; set => Show(ref place, value, " position"); }
        public Vector3 localScale { get => scale; set => Show(ref scale, value, " scale"); }
        public Vector3 localEulerAngles;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    // Start once, then each frame Update on active behaviours and the coroutines whose wait is over.
    public static class PlayerLoop
    {
        internal class Routine { public IEnumerator e; public int frame; }
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static int frame;

        public static void Clear() { behaviours.Clear(); routines.Clear(); }

        public static void Frame()
        {
            frame++;
            foreach (var b in behaviours.ToArray())
                if (b.enabled && b.gameObject.activeSelf)
                {
                    if (!b.started) { b.started = true; Call(() => Invoke(b, "Start")); }
                    Call(() => Invoke(b, "Update"));
                }
            foreach (var r in routines.ToArray())
                if (r.frame < frame && !(r.e.Current is YieldInstruction y && !y.isDone)) Step(r);
            Input.EndFrame();
        }

        // Frames until no coroutine runs, 30 s at most.
        public static void Wait()
        {
            var clock = Stopwatch.StartNew();
            while (routines.Count > 0 && clock.Elapsed.TotalSeconds < 30) { Thread.Sleep(2); Frame(); }
        }

        internal static void Step(Routine r)
        {
            bool more = false;
            Call(() => more = r.e.MoveNext());
            r.frame = frame;
            if (!more) routines.Remove(r);
            else if (!routines.Contains(r)) routines.Add(r);
        }

        static void Invoke(MonoBehaviour b, string method) =>
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(b, null);

        public static void Call(Action action)
        {
            try { action(); }
            catch (Exception x) { Console.WriteLine("Exception: " + (x.InnerException ?? x).Message); }
        }
    }

    public class YieldInstruction
    {
        public virtual bool isDone => true;
    }

    /// <summary>
    /// Resumes on the next Frame call here, unlike Unity, which resumes at the end of the same
    /// frame.
    /// </summary>
    public class WaitForEndOfFrame : YieldInstruction { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => FormattableString.Invariant($"({x}, {y}, {z})");
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1; }
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color white => new Color(1, 1, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Random
    {
        public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// Wall-clock seconds since first use, so it changes within one frame, unlike Unity's
        /// Time.time, which stays fixed at the frame's start.
        /// </summary>
        public static float time => (float)clock.Elapsed.TotalSeconds;
    }

    public struct Touch
    {
        public Vector2 position, deltaPosition;
    }

    // Set by the start's typed commands; each lasts one frame.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseDown, mouseHeld;
        public static float scrollWheel;
        public static Touch[] touches = new Touch[0];
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        /// <summary>
        /// Only button 0 can report a press here, while Unity also reports the right and middle
        /// buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static float GetAxis(string axis) => axis == "Mouse ScrollWheel" ? scrollWheel : 0;

        internal static void EndFrame()
        {
            mouseDown = mouseHeld = false;
            scrollWheel = 0;
            touches = new Touch[0];
        }
    }

    public class Camera
    {
        public static Camera main = new Camera();
        /// <summary>
        /// Returns the point unchanged, unlike Unity, which maps screen pixels through the camera's
        /// projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class Debug { }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain field here, unlike Unity, whose property reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer = "";
    }

    public static class Application
    {
        public static string version = "1.0";
        public static string productName = "App";
        public static string dataPath = Path.Combine(AppContext.BaseDirectory, productName + "_Data");
        /// <summary>
        /// Prints the address instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("URL: " + url);
    }

    // Kept in a file beside the program, so settings outlive the run.
    public static class PlayerPrefs
    {
        static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");

        static Dictionary<string, string> Load() =>
            File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

        static string Get(string key) => Load().GetValueOrDefault(key);

        /// <summary>
        /// Each set rewrites the file at once, unlike Unity, which keeps changes in memory until
        /// PlayerPrefs.Save or quit.
        /// </summary>
        static void Set(string key, string value)
        {
            var prefs = Load();
            prefs[key] = value;
            File.WriteAllText(path, JsonSerializer.Serialize(prefs));
        }

        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Get(key) is string s ? int.Parse(s) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Get(key) is string s ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void DeleteAll() => File.Delete(path);
    }

    // A real HTTP GET.
    public class WWW : YieldInstruction
    {
        internal static readonly HttpClient client = new HttpClient();
        readonly System.Threading.Tasks.Task<string> task;

        public WWW(string url) { task = client.GetStringAsync(url); }
        public override bool isDone => task.IsCompleted;
        public string text => task.IsCompletedSuccessfully ? task.Result : "";
        public string error => task.IsFaulted ? task.Exception.InnerException.Message : null;
    }

    public class Texture : Object
    {
        public SKBitmap bitmap;
        public int width => bitmap.Width;
        public int height => bitmap.Height;
        public override string ToString() => $"{width}x{height}";
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { bitmap = new SKBitmap(width, height); }
        public void Apply() { }
        public byte[] EncodeToPNG() => bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        public byte[] EncodeToJPG() => bitmap.Encode(SKEncodedImageFormat.Jpeg, 75).ToArray();

        public bool LoadImage(byte[] data)
        {
            var decoded = SKBitmap.Decode(data);
            if (decoded != null) bitmap = decoded;
            return decoded != null;
        }

        public void ReadPixels(Rect source, int x, int y)
        {
            using var canvas = new SKCanvas(bitmap);
            canvas.DrawBitmap(RenderTexture.active.bitmap, SKRect.Create(source.x, source.y, source.width, source.height),
                SKRect.Create(x, y, source.width, source.height));
        }
    }

    public enum RenderTextureFormat { ARGB32, Default }
    public enum RenderTextureReadWrite { Linear }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { bitmap = new SKBitmap(width, height); }
        public bool Create() => true;
        public void Release() => bitmap.Dispose();

        /// <summary>
        /// Always allocates a new texture, unlike Unity, which reuses released temporaries from a
        /// pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
            new RenderTexture(width, height, depth, format);

        public static void ReleaseTemporary(RenderTexture texture) => texture.bitmap.Dispose();
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture destination)
        {
            using var canvas = new SKCanvas(destination.bitmap);
            canvas.DrawBitmap(source.bitmap, SKRect.Create(destination.width, destination.height));
        }
    }
}
