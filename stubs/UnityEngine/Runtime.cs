// Part of a plain stand-in for the Unity engine, not Unity itself: time, input that the host sets, the
// screen, the log, sounds, the immediate-mode GUI and scene changes, with only the members that this
// project calls. The screen and the speaker print to standard output.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time;

		public static float deltaTime;

		public static float timeScale = 1f;
	}

	public enum KeyCode
	{
		None,
		B,
		C,
		F7,
		F8,
		F9,
		F10,
		F11,
		KeypadPlus,
		KeypadMinus,
		LeftShift,
		RightShift,
		LeftControl,
		RightControl,
		Mouse0,
		Mouse1,
		Mouse2
	}

	/// <summary>
	/// The host sets the mouse and the held keys and buttons before a frame; "down" and "up" are worked out
	/// against the frame before.
	/// </summary>
	public static class Input
	{
		public static Vector3 mousePosition;

		public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

		private static HashSet<KeyCode> before = new HashSet<KeyCode>();

		internal static void EndFrame()
		{
			before = new HashSet<KeyCode>(held);
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return held.Contains(key) && !before.Contains(key);
		}

		public static bool GetKeyDown(string name)
		{
			return GetKeyDown(ToKeyCode(name));
		}

		public static bool GetKeyUp(string name)
		{
			return !held.Contains(ToKeyCode(name)) && before.Contains(ToKeyCode(name));
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		private static KeyCode ToKeyCode(string name)
		{
			return (KeyCode) Enum.Parse(typeof(KeyCode), name.Replace(" ", ""), true);
		}
	}

	public static class Screen
	{
		public static int width = 600;

		public static int height = 800;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	public static class Application
	{
		public static string loadedLevelName;

		public static void LoadLevel(string name)
		{
			loadedLevelName = name;
			Console.WriteLine("[scene] " + name);
		}
	}

	public class SpriteRenderer : Component
	{
		public Color color = Color.white;

		public int sortingOrder;
	}

	public class Animator : Component
	{
	}

	public class GUISkin : Object
	{
	}

	public class AudioClip : Object
	{
	}

	public static class AudioSource
	{
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			Console.WriteLine("[sound] " + clip.name);
		}
	}

	/// <summary>
	/// Rects count y from the top of the screen. Each text that is drawn in a frame and was not drawn in
	/// the frame before is printed.
	/// </summary>
	public static class GUI
	{
		public static GUISkin skin;

		public static Color color = Color.white;

		public static bool enabled = true;

		/// <summary>
		/// The buttons drawn in the last frame, by label, for the host to click.
		/// </summary>
		public static Dictionary<string, Rect> buttons = new Dictionary<string, Rect>();

		private static Dictionary<string, Rect> drawingButtons = new Dictionary<string, Rect>();

		private static HashSet<string> drawn = new HashSet<string>();

		private static HashSet<string> before = new HashSet<string>();

		internal static void EndFrame()
		{
			before = drawn;
			drawn = new HashSet<string>();
			buttons = drawingButtons;
			drawingButtons = new Dictionary<string, Rect>();
		}

		public static void Label(Rect position, string text)
		{
			if (drawn.Add(text) && !before.Contains(text))
			{
				Console.WriteLine("[screen] " + text);
			}
		}

		public static void Box(Rect position, string text)
		{
			Label(position, text);
		}

		/// <summary>
		/// True when the left button went down inside the rect in this frame.
		/// </summary>
		public static bool Button(Rect position, string text)
		{
			Label(position, text);
			drawingButtons[text] = position;
			Vector3 mouse = Input.mousePosition;
			return enabled && Input.GetMouseButtonDown(0) && position.Contains(new Vector2(mouse.x, Screen.height - mouse.y));
		}
	}
}
