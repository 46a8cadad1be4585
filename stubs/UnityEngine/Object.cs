// Stand-in for the Unity engine: not the engine itself, only the members that the scripts in src/ call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>Base of the engine's objects; once destroyed it compares equal to null and tests false.</summary>
	public class Object
	{
		internal bool destroyed;

		public string name { get; set; }

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			if (!a || !b) {
				return !a && !b;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && !this;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>Clones the whole hierarchy of a GameObject, names the clone as the engine does and wakes its scripts.</summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject clone = PlayerLoop.Clone((GameObject)(Object)original);
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			return (T)(Object)clone;
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		/// <summary>The object goes at the end of the frame in which its time comes.</summary>
		public static void Destroy(Object obj, float t)
		{
			PlayerLoop.doomed.Add((obj, Time.realtimeSinceStartup + t));
		}

		/// <summary>There is one scene here, never unloaded.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		internal Object Copy()
		{
			return (Object)MemberwiseClone();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awake;
		internal bool started;
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene;

		public string tag { get; set; } = "Untagged";
		public Transform transform { get; }

		/// <summary>A new object stands in the scene at once.</summary>
		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			inScene = true;
			PlayerLoop.scene.Add(this);
		}

		/// <summary>Scripts added to an object of the scene are woken (Awake) at once.</summary>
		public T AddComponent<T>() where T : Component
		{
			T c = Activator.CreateInstance<T>();
			c.gameObject = this;
			c.name = name;
			components.Add(c);
			if (inScene && c is MonoBehaviour m) {
				PlayerLoop.Wake(m);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		/// <summary>Live scene objects only, never prefabs.</summary>
		public static GameObject Find(string name)
		{
			return PlayerLoop.scene.FirstOrDefault(g => g.name == name);
		}

		public static GameObject FindWithTag(string tag)
		{
			return PlayerLoop.scene.FirstOrDefault(g => g.tag == tag);
		}

		/// <summary>Calls the named method, private ones too, on every script of this object.</summary>
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (MonoBehaviour m in components.OfType<MonoBehaviour>().ToList()) {
				var method = m.GetType().GetMethod(methodName, PlayerLoop.Any, null, new[] { value.GetType() }, null);
				if (method != null) {
					received = true;
					PlayerLoop.Invoke(m, method, value);
				}
			}
			if (!received) {
				Debug.Log("SendMessage " + methodName + " has no receiver!");
			}
		}
	}

	/// <summary>Position and rotation are kept local to the parent, so a child follows its parent; it enumerates its children.</summary>
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

		public Transform parent
		{
			get { return parentTransform; }
			set {
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation
		{
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 forward
		{
			get { return rotation * new Vector3(0f, 0f, 1f); }
		}

		public IEnumerator GetEnumerator()
		{
			return children.GetEnumerator();
		}

		public Transform Find(string n)
		{
			return children.FirstOrDefault(c => c.gameObject.name == n);
		}

		/// <summary>Turns the forward axis toward the point, keeping the world up; a point on the object leaves it as it is.</summary>
		public void LookAt(Vector3 worldPosition)
		{
			Vector3 d = worldPosition - position;
			float length = (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
			if (length > 1e-6f) {
				float pitch = -(float)Math.Asin(d.y / length) * Mathf.Rad2Deg;
				float yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
				rotation = Quaternion.Euler(pitch, yaw, 0f);
			}
		}

		/// <summary>Moves along the object's own axes.</summary>
		public void Translate(Vector3 translation)
		{
			position = position + rotation * translation;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(xAngle, yAngle, zAngle);
			rotation = relativeTo == Space.World ? q * rotation : rotation * q;
		}
	}
}
