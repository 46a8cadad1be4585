// Stand-in for the Unity engine: not the engine itself, only the members that the scripts in src/ call.
// What the host sets for a frame (keys, axes, the mouse button) is read here.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public enum KeyCode
	{
		Alpha1,
		B, C, E, F, G, H, I, J, K, L, M, N, O, P, T, V, X, Z,
		Escape
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static bool rightButton;

		public static bool GetKeyDown(KeyCode key)
		{
			return keys.Contains(key);
		}

		public static float GetAxis(string axisName)
		{
			return axes.TryGetValue(axisName, out float value) ? value : 0f;
		}

		public static bool GetMouseButton(int button)
		{
			return button == 1 && rightButton;
		}
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float deltaTime { get; internal set; }

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}
	}

	/// <summary>The log goes to standard error.</summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public static class Application
	{
		/// <summary>The folder that holds the built scripts.</summary>
		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
		}

		public static bool runInBackground { get; set; }

		/// <summary>Ends the player loop at the end of this frame.</summary>
		public static void Quit()
		{
			PlayerLoop.quitting = true;
		}
	}

	public static class Security
	{
		/// <summary>No platform here needs a socket policy.</summary>
		public static bool PrefetchSocketPolicy(string ip, int atPort)
		{
			return true;
		}
	}

	public static class Screen
	{
		public static int width
		{
			get { return 1200; }
		}

		public static int height
		{
			get { return 800; }
		}

		public static bool fullScreen { get; set; }
	}
}
