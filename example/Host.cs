// The host's part, done here in place of the engine's editor and player: builds the scene that the
// scripts expect (blank placeholders, no art), runs the stand-in engine's player loop and reads one
// command a line from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Host
{
	/// <summary>
	/// Assigned by BuildScene; Name reads its agent collections, so Name must not run before the
	/// scene is built.
	/// </summary>
	static ClientRender clientRender;
	/// <summary>
	/// Root objects from the last "look NAME", numbered from 1. "click N" and "look N" index into
	/// it, so a look must come first; an N outside the list throws, and Main reports the exception.
	/// </summary>
	static List<GameObject> looked = new List<GameObject>();

	public static void Main()
	{
		BuildScene();
		// The loop stops when Application.Quit has ended the player loop or when standard input
		// ends; each line's output is written before the next line is read.
		for (string line; PlayerLoop.Running && (line = Console.ReadLine()) != null;) {
			try {
				Console.Write(Run(line));
			} catch (Exception e) {
				Console.WriteLine("error: " + e.Message);
			}
		}
		Environment.Exit(0);
	}

	public static void BuildScene()
	{
		// Reset empties the scene, so only the objects made below exist. The camera tagged
		// MainCamera is the one Camera.main returns while it is enabled.
		PlayerLoop.Reset();
		MakeCamera("Main Camera").AddComponent<CameraMove>().gameObject.tag = "MainCamera";
		MakeCamera("CameraCenital");
		var root = new GameObject("ClientRender");
		clientRender = root.AddComponent<ClientRender>();
		root.AddComponent<CControl>();
		// Each model is built in the scene, so the scripts added to it run Awake at once, before
		// AgentModel sets their fields; Prefab then removes the model and its children.
		clientRender.soldierModelAllied = AgentModel("SoldierAllied", "soldier");
		clientRender.soldierModelAxis = AgentModel("SoldierAxis", "soldier");
		clientRender.medicModelAllied = AgentModel("MedicAllied", "medic");
		clientRender.medicModelAxis = AgentModel("MedicAxis", "medic");
		clientRender.fieldOpsModelAllied = AgentModel("FieldOpsAllied", "fieldops");
		clientRender.fieldOpsModelAxis = AgentModel("FieldOpsAxis", "fieldops");
		clientRender.tree = PlayerLoop.Prefab(new GameObject("Tree"));
		clientRender.ammoPackModel = PlayerLoop.Prefab(new GameObject("AmmoPack"));
		clientRender.medicPackModel = PlayerLoop.Prefab(new GameObject("MedicPack"));
		clientRender.flagModel = PlayerLoop.Prefab(new GameObject("Flag"));
		clientRender.graveAxisModel = PlayerLoop.Prefab(new GameObject("GraveAxis"));
		clientRender.graveAlliedModel = PlayerLoop.Prefab(new GameObject("GraveAllied"));
		clientRender.shootingSound = new AudioClip { name = "shot" };
		clientRender.dyingSound = new AudioClip { name = "dying" };
		clientRender.reloadSound = new AudioClip { name = "reload" };
	}

	static GameObject MakeCamera(string name)
	{
		var camera = new GameObject(name);
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();
		camera.AddComponent<AudioSource>();
		return camera;
	}

	static GameObject Child(GameObject parent, GameObject child)
	{
		child.transform.parent = parent.transform;
		return child;
	}

	static GameObject AgentModel(string name, string type)
	{
		var model = new GameObject(name);
		model.AddComponent<Animation>();
		model.AddComponent<MouseDetection>();
		foreach (string bar in new[] { "HealthBar", "AmmoBar" }) {
			GameObject barObject = Child(model, new GameObject(bar));
			barObject.AddComponent<FacingCamera>();
			Child(barObject, new GameObject(bar + "Foreground"));
			Child(barObject, new GameObject(bar + "Background"));
		}
		// The model's own camera is its child. Both scripts hold that Camera and the model, and
		// cloning points these fields at the clone's own objects.
		GameObject camera = Child(model, MakeCamera("Camera"));
		var enable = camera.AddComponent<EnableMyCamera>();
		enable.MyCamera = camera.GetComponent<Camera>();
		enable.TheFather = model;
		enable.MyType = type;
		var disable = camera.AddComponent<DisableMyCamera>();
		disable.MyCamera = enable.MyCamera;
		disable.TheFather = model;
		return PlayerLoop.Prefab(model);
	}

	/// <summary>Runs one command and gives back what it prints.</summary>
	public static string Run(string line)
	{
		// Empty entries are dropped, so a blank line gives no words: FirstOrDefault returns null
		// and the command prints nothing.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (words.FirstOrDefault()) {
			case null:
				return string.Empty;
			case "look":
				// With no name, the filter is the empty string, which every name starts with, so
				// all root objects are listed.
				return Look(words.Skip(1).FirstOrDefault() ?? string.Empty);
			case "type":
				// The label is one word and the rest is rejoined with single spaces: "type Name
				// Bob  Smith" gives label "Name" and text "Bob Smith".
				PlayerLoop.Type(words[1], string.Join(" ", words.Skip(2)));
				break;
			case "press":
				PlayerLoop.Press(string.Join(" ", words.Skip(1)));
				break;
			case "key":
				foreach (string key in words.Skip(1)) {
					// Key names are parsed exactly as KeyCode members; an unknown name throws.
					PlayerLoop.Key(Enum.Parse<KeyCode>(key));
				}
				break;
			case "move":
				// Axis values last one frame, because the frame clears its input when it ends.
				PlayerLoop.Axis("Horizontal", Number(words[1]));
				PlayerLoop.Axis("Vertical", Number(words[2]));
				break;
			case "turn":
				PlayerLoop.HoldRightButton();
				PlayerLoop.Axis("Mouse X", Number(words[1]));
				PlayerLoop.Axis("Mouse Y", Number(words[2]));
				break;
			case "click":
				// N counts from 1, so "click 1" targets looked[0].
				PlayerLoop.Click(looked[int.Parse(words[1]) - 1]);
				break;
			case "wait":
				// The loop runs a frame about every 20 ms of real time. Because it is a do-while,
				// "wait 0" still runs one frame; it stops early if the player loop has quit.
				float end = Time.realtimeSinceStartup + Number(words[1]);
				do {
					PlayerLoop.Frame();
					Thread.Sleep(20);
				} while (PlayerLoop.Running && Time.realtimeSinceStartup < end);
				return Screen();
			default:
				// An unknown word prints this help and runs no frame.
				return "commands: type LABEL TEXT, press CAPTION, key K..., move H V, turn X Y, click N, wait SECONDS, look [NAME|N]\n";
		}
		// Every other input command gets exactly one frame to act on what it set.
		PlayerLoop.Frame();
		return Screen();
	}

	static float Number(string text)
	{
		// The invariant culture makes '.' the decimal point on any machine.
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	/// <summary>Every text that GUI drew in the last frame, then the enabled cameras.</summary>
	static string Screen()
	{
		var screen = new StringBuilder();
		foreach (string text in PlayerLoop.Drawn) {
			screen.AppendLine(text);
		}
		// Only objects whose Camera component exists and is enabled are listed, each by its path.
		var cameras = PlayerLoop.Objects.Where(g => g.GetComponent<Camera>() != null && g.GetComponent<Camera>().enabled);
		screen.AppendLine("camera: " + string.Join(", ", cameras.Select(Name)));
		if (UnityEngine.Screen.fullScreen) {
			screen.AppendLine("full screen");
		}
		return screen.ToString();
	}

	static string Look(string what)
	{
		var text = new StringBuilder();
		// A numeric argument lists the whole subtree of that looked object. Any other text
		// replaces the list with the matching root objects.
		if (int.TryParse(what, out int n)) {
			foreach (Transform child in Descendants(looked[n - 1].transform)) {
				text.AppendLine(Name(child.gameObject) + " " + child.position + " " + child.rotation + " " + child.localScale);
			}
			return text.ToString();
		}
		looked = PlayerLoop.Objects.Where(g => g.transform.parent == null && g.name.StartsWith(what)).ToList();
		for (int i = 0; i < looked.Count; i++) {
			text.Append((i + 1) + " " + Name(looked[i]) + " " + looked[i].transform.position);
			// The value is empty when the object has no Animation component or no clip is playing.
			text.AppendLine(" " + looked[i].GetComponent<Animation>()?.Playing);
		}
		return text.ToString();
	}

	static IEnumerable<Transform> Descendants(Transform parent)
	{
		// Depth-first, in pre-order: each child comes before its own subtree.
		return parent.Cast<Transform>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
	}

	/// <summary>An object's path in the scene, with the agent's name where it is an agent's model.</summary>
	static string Name(GameObject g)
	{
		// The path is built by recursing up the parents, so a bar's foreground reads
		// "SoldierAllied(Clone)/HealthBar/HealthBarForeground".
		string name = g.transform.parent == null ? g.name : Name(g.transform.parent.gameObject) + "/" + g.name;
		var models = new[] { clientRender.SoldierAgents, clientRender.MedicAgents, clientRender.FieldOpsAgents };
		// Null collections are skipped. If no entry's value is this object, the default entry's
		// Key is null and the bare path is returned.
		string agent = models.Where(m => m != null).SelectMany(m => m).FirstOrDefault(m => m.Value == g).Key;
		return agent == null ? name : name + " [" + agent + "]";
	}
}
