// Stand-in for Unity's platform services: Debug (to the console), PlayerPrefs (in memory),
// Input (state the host or a test sets), Application (records opened URLs), SystemInfo, Screen,
// JsonUtility (public fields through Newtonsoft.Json), LayerMask and GUILayout.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
		// Nothing is drawn here.
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteAll() { values.Clear(); }
		public static void SetString(string key, string value) { values[key] = value; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	// No device: the host or a test sets the pointer state; buttons stay as set until changed.
	public static class Input
	{
		static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3], buttonsUp = new bool[3];
		static readonly List<Touch> touches = new List<Touch>();
		public static Vector3 mousePosition { get; set; }
		public static Vector2 mouseScrollDelta { get; set; }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetMouseButton(int button) { return buttons[button]; }
		public static bool GetMouseButtonDown(int button) { return buttonsDown[button]; }
		public static bool GetMouseButtonUp(int button) { return buttonsUp[button]; }

		// Sets a mouse button as held (down) or released (up) for the following frames.
		public static void SetMouseButton(int button, bool held, bool down, bool up) {
			buttons[button] = held;
			buttonsDown[button] = down;
			buttonsUp[button] = up;
		}

		internal static void ResetState() {
			Array.Clear(buttons, 0, 3);
			Array.Clear(buttonsDown, 0, 3);
			Array.Clear(buttonsUp, 0, 3);
			touches.Clear();
			mousePosition = Vector3.zero;
			mouseScrollDelta = Vector2.zero;
		}
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }
	public enum SystemLanguage { English, French, German, Spanish, Italian, Portuguese, Russian, Japanese, Korean, ChineseSimplified, ChineseTraditional, Unknown }
	public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

	public static class Application
	{
		public static readonly List<string> openedURLs = new List<string>();
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static ApplicationInstallMode installMode { get; set; } = ApplicationInstallMode.Unknown;
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static string version { get; set; } = "1.0";
		/// <summary>
		/// Gives the system temporary folder, while Unity gives a folder set aside for this
		/// application that is kept between runs.
		/// </summary>
		public static string persistentDataPath { get { return System.IO.Path.GetTempPath(); } }
		// No browser here: the address is recorded.
		public static void OpenURL(string url) { openedURLs.Add(url); }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A new random identifier is made each time the process starts, while Unity reports one
		/// that stays the same on a device.
		/// </summary>
		public static string deviceUniqueIdentifier { get; set; } = Guid.NewGuid().ToString("N");
	}

	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
	}

	public static class JsonUtility
	{
		/// <summary>
		/// Newtonsoft.Json writes public properties and skips private [SerializeField] fields, the
		/// opposite of Unity's JsonUtility, which reads and writes fields only.
		/// </summary>
		public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj); }
		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
	}

	public struct LayerMask
	{
		// Unity's built-in layers; the project's own layers (set in its tag manager) take 8 and up.
		static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		public int value;
		/// <summary>
		/// An unknown name is added as a new layer and gets the next index here, while Unity
		/// returns -1 for any name not defined in the project.
		/// </summary>
		public static int NameToLayer(string layerName) {
			if (string.IsNullOrEmpty(layerName)) return -1;
			int index = layers.IndexOf(layerName);
			if (index >= 0) return index;
			layers.Add(layerName);
			return layers.Count - 1;
		}
		public static implicit operator int(LayerMask mask) { return mask.value; }
	}

	public static class GUILayout
	{
		public static void Space(float pixels) { }
	}
}
