// Stand-in for the Unity engine: not the engine itself, only the members that the scripts in src/ call.
// Nothing is rendered or heard: a sound played prints its clip's name.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		/// <summary>The enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get {
				return PlayerLoop.scene.Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>())
					.FirstOrDefault(c => c != null && c.enabled);
			}
		}
	}

	public class AudioListener : Behaviour
	{
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public void PlayOneShot(AudioClip clip)
		{
			Console.WriteLine("sound: " + (clip == null ? "none" : clip.name));
		}
	}

	/// <summary>Every clip here lasts one second.</summary>
	public class Animation : Behaviour
	{
		string clip;
		float started;

		/// <summary>The clip playing now, or null.</summary>
		public string Playing
		{
			get { return clip != null && IsPlaying(clip) ? clip : null; }
		}

		public bool Play(string animation)
		{
			clip = animation;
			started = Time.realtimeSinceStartup;
			return true;
		}

		public bool IsPlaying(string name)
		{
			return clip == name && Time.realtimeSinceStartup - started < 1f;
		}
	}
}
