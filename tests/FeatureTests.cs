/*
 * xUnit tests that drive the whole scene through Match, one feature each. Each test builds a fresh
 * scene and usually connects to the game server that Match starts once for the run. It then issues
 * host commands ("key", "type", "press", "wait", "move", "turn") and polls frames with Until. Each
 * check reads one of four things: the returned screen text, console output, scene objects or the
 * servers' log. Tests run one at a time because they share engine statics and fixed ports, and
 * every Match presses Escape on Dispose.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>One test for each thing the client offers, run as the example runs it against the stand-in servers.</summary>
public class FeatureTests
{
	/// <summary>
	/// Compares by the sum of absolute component differences, so parse and scale rounding still
	/// passes: (27.4, 0, 3.4) against (27.4001, 0, 3.3999) sums to 0.0002, under 1e-3.
	/// </summary>
	static bool Near(Vector3 a, Vector3 b)
	{
		Vector3 d = a - b;
		return Math.Abs(d.x) + Math.Abs(d.y) + Math.Abs(d.z) < 1e-3f;
	}

	[Fact]
	public void ConnectDrawsTheMapAndPlacesTheFlagAndAgents()
	{
		using var m = new Match();
		Assert.DoesNotContain("IP Remote", m.Connect());
		Assert.Contains("client: READY", m.ServerSaid);
		Assert.Equal(12 + 2 * 16, Match.Count("Tree(Clone)"));
		Assert.True(Near(new Vector3(27.4f, 0f, 3.4f), GameObject.Find("Flag(Clone)").transform.position));
		Assert.Equal(6, Match.Count("Soldier") + Match.Count("Medic") + Match.Count("FieldOps"));
		Vector3 start = m.Model("A1").transform.position;
		// A1's model must leave its first position within Until's frame budget, so updates must
		// keep arriving after the first draw.
		m.Until(_ => !Near(start, m.Model("A1").transform.position));
	}

	[Fact]
	public void ModelsFollowTheMessages()
	{
		using var m = new Match();
		m.Connect();
		GameObject x1 = m.Model("X1");
		Transform health = x1.transform.Find("HealthBar").Find("HealthBarForeground");
		// The hit comes later in the match, so the bar's scale is polled, and compared within 1e-4
		// because it is a float.
		m.Until(_ => Math.Abs(health.localScale.x - 0.7f) < 1e-4f);
		Assert.Equal("soldierHitFront", x1.GetComponent<Animation>().Playing);
		Assert.Equal("soldierWalk", m.Model("A2").GetComponent<Animation>().Playing);
		Assert.True(Near(new Vector3(0.7071f, 0f, -0.7071f), m.Model("A1").transform.forward));
		// Stops at the first frame where A1's ammo reads 60, then runs one more frame before
		// reading the sounds.
		m.Until(_ => m.Client.GameInfo.Agents["A1"].Ammo == 60);
		m.Run("wait 0.1");
		string sounds = m.Printed.ToString();
		Assert.Single(Regex.Matches(sounds, "sound: shot"));
		// Counts reloads only after the first shot, so exactly one reload must follow it.
		Assert.Single(Regex.Matches(sounds.Substring(sounds.IndexOf("sound: shot")), "sound: reload"));
		Assert.Equal(0.6f, m.Model("A1").transform.Find("AmmoBar").Find("AmmoBarForeground").localScale.x, 4);
	}

	[Fact]
	public void PacksComeAndGoAndTheFlagFollowsItsCarrier()
	{
		using var m = new Match();
		m.Connect();
		m.Until(_ => Match.Count("MedicPack(Clone)") == 1 && Match.Count("AmmoPack(Clone)") == 1);
		Assert.True(Near(new Vector3(11.4f, 0.5f, 19.4f), GameObject.Find("MedicPack(Clone)").transform.position));
		Assert.True(Near(new Vector3(27.4f, 0f, 3.4f), GameObject.Find("Flag(Clone)").transform.position));
		m.Until(_ => Match.Count("MedicPack(Clone)") + Match.Count("AmmoPack(Clone)") == 0);
		Transform carrier = m.Model("A3").transform;
		// The flag must sit a fifth of the carrier's forward vector behind it: a carrier at (10,
		// 0, 10) facing +z puts it at (10, 0, 9.8).
		m.Until(_ => Near(carrier.position - carrier.forward / 5, GameObject.Find("Flag(Clone)").transform.position));
	}

	[Fact]
	public void ADeadAgentIsBuriedOnceAndTheViewGoesBack()
	{
		using var m = new Match();
		m.Connect();
		GameObject x1 = m.Control("X1");
		Assert.Contains("camera: SoldierAxis(Clone) [X1]/Camera", m.Run("key M"));
		// The camera must switch back to the main view in the same frame that the grave appears.
		string screen = m.Until(_ => Match.Count("GraveAxis(Clone)") == 1);
		Assert.Contains("camera: Main Camera" + Environment.NewLine, screen);
		Assert.True(Near(new Vector3(24.4f, 0f, 5.15f), GameObject.Find("GraveAxis(Clone)").transform.position));
		// Waits until the destroyed model compares false.
		m.Until(_ => !x1);
		// Another 0.3 s of frames must not add a second grave.
		m.Run("wait 0.3");
		Assert.Equal(1, Match.Count("GraveAxis(Clone)"));
	}

	[Fact]
	public void TheEndShowsTheWinnerAndQuits()
	{
		using var m = new Match();
		m.Connect();
		m.Until(screen => screen.Contains("GAME FINISHED. WINNER TEAM: ALLIED"));
		m.Until(_ => m.ServerSaid.Contains("server: connection closed"));
		Assert.Contains("client: QUIT", m.ServerSaid);
		Assert.Contains("GAME FINISHED", m.Run("wait 0.1"));
		// The end message must be handled without a FormatException reaching the log.
		Assert.DoesNotContain("FormatException", m.Logged);
	}

	[Fact]
	public void ClickingAnAgentShowsItsStatus()
	{
		using var m = new Match();
		m.Connect();
		// Selects A1 by a click alone, without B.
		PlayerLoop.Click(m.Model("A1"));
		string screen = m.Run("wait 0");
		Assert.Contains("AGENT:A1 SOLDIER ALLIED", screen);
		Assert.Matches("HEALTH:100\\s+AMMO:\\d+\\s+ANGLE:0.785\\d*\\s+POS:[\\d.]+ [\\d.]+", screen);
	}

	[Fact]
	public void BControlsTheSelectedAgentAndConnectsToTheAcc()
	{
		using var m = new Match();
		m.Connect();
		// With nothing selected, B shows no selection.
		Assert.DoesNotContain("SELECTED", m.Run("key B"));
		m.Control("A1");
		Assert.Contains("A1 SELECTED", m.Run("wait 0"));
		// Controlling an agent opens CControl's socket to the ACC.
		Assert.True(m.Client.GetComponent<CControl>().ClientSocket.Connected);
	}

	[Fact]
	public void AnOrderReachesTheAccForTheControlledAgent()
	{
		using var m = new Match();
		m.Connect();
		// V before any agent is controlled must send nothing; the single "ACC:" check below proves
		// it.
		m.Run("key V");
		m.Control("A1");
		Assert.Contains("A1 SHOT", m.Run("key V"));
		m.Until(_ => m.ServerSaid.Contains("ACC: receiver A1@127.0.0.1:1099/JADE content order(shot)"));
		Assert.Single(Regex.Matches(m.ServerSaid, "ACC:"));
		CControl control = m.Client.GetComponent<CControl>();
		string http = control.http_message;
		// Adding 4, the length of the blank CRLF pair, gives where the body starts: a blank line
		// at index 200 puts the body at 204, and a 500-character message then needs
		// "Content-Length: 296".
		int body = http.IndexOf("\r\n\r\n") + 4;
		Assert.StartsWith("POST http://127.0.0.1/acc HTTP/1.1\r\n", http);
		Assert.Contains("\r\nContent-Length: " + (http.Length - body) + "\r\n", http.Substring(0, body));
		// The envelope's payload length must match the ACL message it carries.
		Assert.Contains("<payload-length>" + control.info_message.Length + "</payload-length>", http);
		Assert.StartsWith("(INFORM\r\n :sender ( agent-identifier :name \"Unity@127.0.0.1:1099/JADE\"", control.info_message);
	}

	[Fact]
	public void GShowsTheControlledAgent()
	{
		using var m = new Match();
		m.Connect();
		m.Control("A1");
		PlayerLoop.Click(m.Model("X2"));
		Assert.Contains("AGENT:X2", m.Run("wait 0"));
		Assert.Contains("AGENT:A1", m.Run("key G"));
	}

	[Fact]
	public void PSendsATypedMessageToTheAgentNamed()
	{
		using var m = new Match();
		m.Connect();
		m.Control("A1");
		Assert.Contains("<Send>", m.Run("key P"));
		m.Run("type To A2");
		m.Run("type Content hello");
		m.Run("press Send");
		// Pressing Send closes the form.
		Assert.DoesNotContain("<Send>", m.Run("wait 0"));
		// The order carries the typed content and the sender's lowercase name.
		m.Until(_ => Regex.IsMatch(m.ServerSaid, "ACC: receiver A2@127.0.0.1:1099/JADE content order\\(inform,hello,a1,\\d+,\\d+\\)"));
	}

	[Fact]
	public void CamerasSwitchWithOneListener()
	{
		using var m = new Match();
		m.Connect();
		Assert.Contains("camera: Main Camera" + Environment.NewLine, m.Run("wait 0"));
		Assert.Contains("camera: CameraCenital" + Environment.NewLine, m.Run("key T"));
		// Clearing the console output isolates what the N frame prints.
		m.Printed.GetStringBuilder().Clear();
		Assert.Contains("camera: Main Camera" + Environment.NewLine, m.Run("key N"));
		// Switching back to the main camera must print only one reload sound.
		Assert.Equal("sound: reload" + Environment.NewLine, m.Printed.ToString());
		m.Control("A1");
		Assert.Contains("camera: SoldierAllied(Clone) [A1]/Camera" + Environment.NewLine, m.Run("key M"));
		// Across every object in the loop exactly one AudioListener may be enabled, whichever
		// camera is live.
		Assert.Single(PlayerLoop.Objects, g => g.GetComponent<AudioListener>() is AudioListener l && l.enabled);
	}

	[Fact]
	public void TheFreeCameraMovesAndTurnsAndTheBarsFaceIt()
	{
		using var m = new Match();
		m.Connect();
		Transform camera = Camera.main.transform;
		m.Run("move 1 0");
		Assert.True(camera.position.x > 0f);
		// A turn of 10 must leave the camera at a yaw of 30 degrees. The rotations are compared by
		// their text form, which rounds.
		m.Run("turn 10 0");
		Assert.Equal(Quaternion.Euler(0f, 30f, 0f).ToString(), camera.rotation.ToString());
		m.Run("wait 0.1");
		// After a frame the bars take the camera's rotation.
		Assert.Equal(camera.rotation.ToString(), m.Model("A1").transform.Find("HealthBar").rotation.ToString());
	}

	[Fact]
	public void HelpPagesClockAndFullScreen()
	{
		using var m = new Match();
		// H steps through two help pages and then hides help.
		Assert.Contains("H -> Display Help", m.Run("key H"));
		Assert.Contains("B -> Control Selected Agent", m.Run("key H"));
		Assert.DoesNotContain(" -> ", m.Run("key H"));
		// O shows a clock as hh:mm:ss.
		Assert.Matches("\\d\\d:\\d\\d:\\d\\d", m.Run("key O"));
		Assert.Contains("full screen", m.Run("key F"));
	}

	[Fact]
	public void EscapeQuitsWhenConnected()
	{
		using var m = new Match();
		m.Connect();
		// Escape stops the loop at once, and the server must later receive QUIT.
		m.Run("key Escape");
		Assert.False(PlayerLoop.Running);
		m.Until(_ => m.ServerSaid.Contains("client: QUIT"));
	}
}
