// Stand-in for the Unity engine's player loop: not the engine itself. The host builds the scene,
// sets the input of a frame and runs frames: Start before a script's first Update, then every
// script's Update, then its OnGUI. What a callback throws is logged and the frame goes on, and
// what a script's own thread throws is logged too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		internal const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal static readonly List<(Object obj, float time)> doomed = new List<(Object, float)>();
		internal static bool quitting;
		static readonly List<GameObject> clicks = new List<GameObject>();
		static float lastFrame;

		static PlayerLoop()
		{
			ExceptionHandling.SetUnhandledExceptionHandler(e => {
				Debug.Log(e);
				return true;
			});
		}

		/// <summary>False once Application.Quit has ended the loop.</summary>
		public static bool Running { get; private set; } = true;

		/// <summary>The live scene objects.</summary>
		public static IReadOnlyList<GameObject> Objects
		{
			get { return scene; }
		}

		/// <summary>The text that GUI drew in the last frame.</summary>
		public static IReadOnlyList<string> Drawn
		{
			get { return GUI.drawn; }
		}

		public static void Key(KeyCode key)
		{
			Input.keys.Add(key);
		}

		public static void Axis(string name, float value)
		{
			Input.axes[name] = value;
		}

		public static void HoldRightButton()
		{
			Input.rightButton = true;
		}

		/// <summary>The text field drawn after the label that starts with label holds text.</summary>
		public static void Type(string label, string text)
		{
			GUI.typeLabel = label;
			GUI.typeText = text;
		}

		public static void Press(string caption)
		{
			GUI.pressed = caption;
		}

		/// <summary>A mouse click on the object: its scripts' OnMouseDown, before Update.</summary>
		public static void Click(GameObject target)
		{
			clicks.Add(target);
		}

		/// <summary>Takes the object and its children out of the scene: a prefab, seen only once instantiated.</summary>
		public static GameObject Prefab(GameObject original)
		{
			original.inScene = false;
			scene.Remove(original);
			foreach (Transform child in original.transform.children) {
				Prefab(child.gameObject);
			}
			return original;
		}

		/// <summary>An empty scene and no input, as at the engine's start.</summary>
		public static void Reset()
		{
			scene.Clear();
			doomed.Clear();
			clicks.Clear();
			EndInput();
			quitting = false;
			Running = true;
			Screen.fullScreen = false;
		}

		public static void Frame()
		{
			if (!Running) {
				return;
			}
			float now = Time.realtimeSinceStartup;
			Time.deltaTime = Math.Min(now - lastFrame, 1f / 3f);
			lastFrame = now;
			GUI.drawn.Clear();
			foreach (MonoBehaviour m in Scripts().Where(m => !m.started)) {
				m.started = true;
				Call(m, "Start");
			}
			foreach (GameObject g in clicks.Where(g => g)) {
				foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToList()) {
					Call(m, "OnMouseDown");
				}
			}
			clicks.Clear();
			foreach (MonoBehaviour m in Scripts().Where(m => m.started)) {
				Call(m, "Update");
			}
			foreach (MonoBehaviour m in Scripts().Where(m => m.started)) {
				Call(m, "OnGUI");
			}
			foreach (var d in doomed.Where(d => d.time <= now).ToList()) {
				doomed.Remove(d);
				Kill(d.obj);
			}
			EndInput();
			if (quitting) {
				foreach (MonoBehaviour m in Scripts()) {
					Call(m, "OnApplicationQuit");
				}
				foreach (GameObject g in scene.ToList()) {
					Kill(g);
				}
				Running = false;
			}
		}

		static void EndInput()
		{
			Input.keys.Clear();
			Input.axes.Clear();
			Input.rightButton = false;
			GUI.typeLabel = null;
			GUI.pressed = null;
		}

		static List<MonoBehaviour> Scripts()
		{
			return scene.SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m && m.enabled).ToList();
		}

		internal static void Wake(MonoBehaviour m)
		{
			m.awake = true;
			Call(m, "Awake");
		}

		static void Call(MonoBehaviour m, string callback)
		{
			MethodInfo method = m.GetType().GetMethod(callback, Any, null, System.Type.EmptyTypes, null);
			if (m && method != null) {
				Invoke(m, method);
			}
		}

		internal static void Invoke(MonoBehaviour m, MethodInfo method, params object[] args)
		{
			try {
				method.Invoke(m, args);
			} catch (TargetInvocationException e) {
				Debug.Log(e.InnerException);
			}
		}

		static void Kill(Object obj)
		{
			if (!obj) {
				return;
			}
			if (obj is GameObject g) {
				foreach (Component c in g.components.ToList()) {
					Kill(c);
				}
				foreach (Transform child in g.transform.children.ToList()) {
					Kill(child.gameObject);
				}
				scene.Remove(g);
				g.transform.parent = null;
			} else if (obj is MonoBehaviour m && m.awake) {
				Call(m, "OnDestroy");
			}
			obj.destroyed = true;
			if (obj is Component mine) {
				mine.gameObject.components.Remove(mine);
			}
		}

		/// <summary>
		/// Clones the hierarchy with its components; every field that referred inside the original
		/// refers to the clone's own object, and the clone's scripts are woken.
		/// </summary>
		internal static GameObject Clone(GameObject original)
		{
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = Copy(original, null, map);
			clone.name = original.name + "(Clone)";
			foreach (Component c in map.Values.OfType<Component>()) {
				for (System.Type t = c.GetType(); t != typeof(Component); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(Any | BindingFlags.DeclaredOnly)) {
						if (f.GetValue(c) is Object v && map.TryGetValue(v, out Object mine)) {
							f.SetValue(c, mine);
						}
					}
				}
			}
			foreach (MonoBehaviour m in map.Values.OfType<MonoBehaviour>()) {
				Wake(m);
			}
			return clone;
		}

		static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(original.name) { tag = original.tag };
			map[original] = g;
			map[original.transform] = g.transform;
			g.transform.parent = parent;
			g.transform.localPosition = original.transform.localPosition;
			g.transform.localRotation = original.transform.localRotation;
			g.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components.Where(c => !(c is Transform))) {
				var mine = (Component)c.Copy();
				mine.gameObject = g;
				if (mine is MonoBehaviour m) {
					m.awake = m.started = false;
				}
				g.components.Add(mine);
				map[c] = mine;
			}
			foreach (Transform child in original.transform.children) {
				Copy(child.gameObject, g.transform, map);
			}
			return g;
		}
	}
}
