// Stand-in for the Unity engine: not the engine itself, only the members that the scripts in src/ call.
// Text in place of the renderer: each frame keeps what GUI drew, and a text field or a button
// answers what the host typed or pressed for that frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		internal static readonly List<string> drawn = new List<string>();
		internal static string typeLabel;
		internal static string typeText;
		internal static string pressed;
		static string lastLabel = string.Empty;

		public static void Label(Rect position, string text)
		{
			DrawLabel(text);
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			DrawLabel(text);
		}

		public static string TextField(Rect position, string text)
		{
			return DrawField(text);
		}

		public static bool Button(Rect position, string text)
		{
			return DrawButton(text);
		}

		internal static void DrawLabel(string text)
		{
			drawn.Add(text);
			lastLabel = text;
		}

		/// <summary>The field drawn after the label that starts with the typed label takes the typed text.</summary>
		internal static string DrawField(string text)
		{
			if (typeLabel != null && lastLabel.StartsWith(typeLabel)) {
				text = typeText;
				typeLabel = null;
			}
			drawn.Add("[" + text + "]");
			return text;
		}

		internal static bool DrawButton(string text)
		{
			drawn.Add("<" + text + ">");
			if (pressed != text) {
				return false;
			}
			pressed = null;
			return true;
		}
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options)
		{
			GUI.DrawLabel(text);
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			return GUI.DrawField(text);
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return GUI.DrawButton(text);
		}

		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption();
		}
	}

	public class GUILayoutOption
	{
	}

	public class GUIStyle
	{
	}
}
