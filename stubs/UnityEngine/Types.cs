// Stand-in for the Unity 5 engine (UnityEngine.dll): values, time, input, settings storage, resources and
// the application, with only the members that the game's scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Plain-C# versions of Unity's value types, math, time, input, settings and resource loading.
	/// Engine queries return fixed values, and assets are read from files on disk rather than from
	/// a built player.
	/// </summary>
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }
		public static Vector2 LerpUnclamped(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * Mathf.Clamp01(t); }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		public static Color Lerp(Color a, Color b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }

		public static Color LerpUnclamped(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;

		public static float Abs(float f) { return Math.Abs(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }
		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("ERROR " + message); }
	}

	public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4 }

	public enum RuntimePlatform { LinuxPlayer = 13, IPhonePlayer = 8 }

	public enum SystemLanguage { English = 10, German = 15, Russian = 30 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
	}

	public static class Input
	{
		public static Touch[] touches { get; internal set; } = new Touch[0];

		public static Touch GetTouch(int index) { return touches[index]; }
	}

	public static class Screen
	{
		/// <summary>
		/// Always 2048 here, where Unity gives the real screen's height in pixels.
		/// </summary>
		public static int height { get { return 2048; } }
	}

	public class Camera : Behaviour
	{
		public static Camera main { get; } = new Camera();

		/// <summary>
		/// Returns the position unchanged, where Unity maps screen pixels into the camera's world
		/// space.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}

	public struct RaycastHit2D { }

	public static class Physics2D
	{
		/// <summary>
		/// Always returns an empty hit, where Unity casts against the scene's 2D colliders.
		/// </summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return new RaycastHit2D(); }
	}

	public class Animator : Behaviour
	{
		public void SetTrigger(string name) { }
	}

	public class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases() { }
	}

	public static class Application
	{
		/// <summary>
		/// Fixed values here, unlike Unity, which reports the running device's platform and system
		/// language.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int loadedLevel { get { return Engine.loadedLevel; } }

		public static void LoadLevel(int index) { Engine.pendingLevel = index; }
		public static void LoadLevel(string name) { Engine.pendingLevel = Engine.IndexOf(name); }
		/// <summary>
		/// Only prints the URL, where Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values = new Dictionary<string, object>();
		internal static string file;

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }
		public static void SetString(string key, string value) { values[key] = value; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is int i ? i : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is string s ? s : defaultValue;
		}

		/// <summary>
		/// Writes a text file only once file has been set, where Unity saves to the platform's own
		/// preference storage.
		/// </summary>
		public static void Save()
		{
			if (file == null) return;
			File.WriteAllLines(file, values.Select(pair => (pair.Value is int ? "i " : "s ") + Escape(pair.Key) + " " + Escape(pair.Value.ToString())));
		}

		internal static void Load()
		{
			values.Clear();
			if (!File.Exists(file)) return;
			foreach (string[] words in File.ReadAllLines(file).Select(line => line.Split(' ')).Where(words => words.Length == 3))
			{
				string value = Unescape(words[2]);
				values[Unescape(words[1])] = words[0] == "i" ? int.Parse(value) : (object)value;
			}
		}

		static string Escape(string s) { return Uri.EscapeDataString(s); }
		static string Unescape(string s) { return Uri.UnescapeDataString(s); }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public class Sprite : Object { }

	public static class Resources
	{
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object
		{
			string file = Engine.ResourcePath(path);
			string key = typeof(T).Name + ":" + path;
			Object asset;
			if (loaded.TryGetValue(key, out asset)) return asset as T;
			string name = Path.GetFileName(path);
			if (typeof(T) == typeof(TextAsset))
			{
				string found = new[] { ".xml", ".txt" }.Select(ext => file + ext).FirstOrDefault(File.Exists);
				return found == null ? null : new TextAsset { name = name, text = File.ReadAllText(found) } as T;
			}
			if (typeof(T) == typeof(Sprite) && File.Exists(file + ".png"))
				asset = new Sprite { name = name };
			else if (typeof(T) == typeof(GameObject) && File.Exists(file + ".txt"))
				asset = new GameObject(name, File.ReadAllLines(file + ".txt"));
			if (asset != null) loaded[key] = asset;
			return asset as T;
		}
	}
}
