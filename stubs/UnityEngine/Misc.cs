// Stand-in for the rest of the Unity engine the game's scripts touch: Time, Debug, Input and Camera
// (set by the host), Screen, Resources (data files beside the program, prefabs and sprites the host
// registers, blank placeholders for art), PlayerPrefs kept in a file, Application, and plain audio,
// particles, renderers, an Animator whose triggers can end in a message, and editor attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time, deltaTime, timeSinceLevelLoad, fixedDeltaTime = 0.02f;
        public static int frameCount;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public enum TouchPhase { Moved, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static bool mouseButton;
        internal static HashSet<string> keysDown = new HashSet<string>();
        public static int touchCount { get { return touches.Length; } }
        public static bool GetKeyDown(string name) { return keysDown.Contains(name); }
        /// <summary>
        /// The button number is ignored: every button reads the one mouseButton flag, while Unity
        /// reports the button asked for.
        /// </summary>
        public static bool GetMouseButton(int button) { return mouseButton; }
        // Host: the key counts as pressed for the next frame.
        public static void PressKey(string name) { keysDown.Add(name); }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080, sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 16;
        public static Camera current;

        public static Camera main
        {
            get { return Engine.objects.Where(g => g.tag == "MainCamera" && g.live).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            // Every camera is treated as orthographic here, with orthographicSize world units per
            // half screen height (16 over 540 pixels gives about 0.03 units a pixel at 1080 high);
            // Unity uses a perspective projection for a perspective camera.
            float unit = orthographicSize / (Screen.height / 2f);
            var origin = transform.position + transform.right * ((p.x - Screen.width / 2f) * unit) + transform.up * ((p.y - Screen.height / 2f) * unit);
            return new Ray(origin, transform.forward);
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class Sprite : Object { }

    public static class Resources
    {
        static Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // Host: a prefab or sprite that Resources.Load(path) returns.
        public static void Register(string path, Object asset) { assets[path] = asset; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (assets.TryGetValue(path, out asset)) return asset;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (File.Exists(file)) return new TextAsset { name = path, text = File.ReadAllText(file) };
            var name = Path.GetFileName(path);
            // Art that is not here: a blank placeholder.
            asset = systemTypeInstance == typeof(Sprite) ? new Sprite { name = name } : (Object)Engine.Asset(() => new GameObject(name));
            return assets[path] = asset;
        }
    }

    public static class PlayerPrefs
    {
        public static string path = "player.prefs";
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get { return values ?? (values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>()); }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetString(string key, string value) { Values[key] = value; }
        public static void Save() { File.WriteAllText(path, JsonSerializer.Serialize(Values)); }
    }

    public enum SystemLanguage { English, Korean, Japanese, Chinese, German, French, Spanish, Russian, Unknown }

    public enum RuntimePlatform { LinuxPlayer, OSXPlayer, IPhonePlayer }

    public static class Application
    {
        public static int targetFrameRate;
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;

        public static SystemLanguage systemLanguage
        {
            get
            {
                SystemLanguage language;
                var culture = CultureInfo.CurrentUICulture;
                while (!culture.Parent.Equals(CultureInfo.InvariantCulture) && !culture.Equals(CultureInfo.InvariantCulture)) culture = culture.Parent;
                return Enum.TryParse(culture.EnglishName, out language) ? language : SystemLanguage.Unknown;
            }
        }

        /// <summary>
        /// Only logs the address, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public class Animator : Behaviour
    {
        // Host: trigger name -> message sent to this object when that trigger's clip ends.
        public Dictionary<string, string> clipEndMessages = new Dictionary<string, string>();
        public float clipLength = 0.25f;

        public void SetTrigger(string name)
        {
            string message;
            if (clipEndMessages.TryGetValue(name, out message))
                Engine.Delay(clipLength, () => { if (gameObject != null) gameObject.SendMessage(message); });
        }

        /// <summary>
        /// Ignored here; in Unity it sets the Animator's float parameter.
        /// </summary>
        public void SetFloat(string name, float value) { }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1;
        public bool isPlaying;
        // Host: the clip PlayOneShot played last.
        public AudioClip lastOneShot;
        public void Play() { isPlaying = true; }
        public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Play, Stop and Clear do nothing here; in Unity they control the particle emission.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void Clear() { }
    }

    public class Material
    {
        public Color color = Color.white;
        /// <summary>
        /// Unity answers from the material's shader, but this stub answers true only for _Color.
        /// </summary>
        public bool HasProperty(string name) { return name == "_Color"; }
    }

    public class Renderer : Component
    {
        public Material material = new Material();
        internal override void OnClone() { material = new Material { color = material.color }; }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class HideInInspector : Attribute { }
    public class SpaceAttribute : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    // A renderer effect: plain.
    public class ColorCorrectionCurves : UnityEngine.MonoBehaviour
    {
        public float saturation = 1;
    }
}
