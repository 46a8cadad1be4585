/*
 * Tests the rules under the features. GameData.updateInfo is fed token arrays split the way the
 * wire text is split. Single behaviours are checked in the scene: the private move-target
 * calculation via reflection, clicks on non-agents, M without control, the mute keys, failed
 * connects, the reader thread ending and Escape without a connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the client's features rest on.</summary>
public class RuleTests
{
	/// <summary>
	/// Base agent record. Per the test below, 90 is health and 40 ammo, and coordinates are divided
	/// by 8.
	/// </summary>
	const string A1 = "A1 1 100 90 40 0 (80, 0, 40) (NaN, 8, NaN) (0, 0, 8)";

	/// <summary>
	/// Splitting on spaces, parentheses and commas turns "(80, 0, 40)" into three tokens.
	/// </summary>
	static string[] Message(string text)
	{
		return text.Split(new[] { ' ', '(', ')', ',' }, StringSplitOptions.RemoveEmptyEntries);
	}

	[Fact]
	public void UpdateInfoIgnoresAnAgentCountTheMessageCannotHold()
	{
		var data = new GameData(null);
		// The count claims two agents but only one record follows, so nothing is stored instead of
		// reading past the tokens.
		data.updateInfo(Message("AGL 2 " + A1 + " 0"));
		Assert.Empty(data.Agents);
	}

	[Fact]
	public void UpdateInfoStoresANaNVelocityAsZeroForNewAndKnownAgents()
	{
		var data = new GameData(null);
		// A NaN velocity component becomes 0 and 8 scales to 1: (NaN, 8, NaN) gives (0, 1, 0).
		data.updateInfo(Message("AGL 1 " + A1 + " 0"));
		Assert.Equal((0f, 1f, 0f), (data.Agents["A1"].Velocity.x, data.Agents["A1"].Velocity.y, data.Agents["A1"].Velocity.z));
		data.updateInfo(Message("AGL 1 " + A1.Replace("(NaN, 8, NaN)", "(8, NaN, 8)").Replace(" 90 40 ", " 70 30 ") + " 0"));
		Agent a1 = data.Agents["A1"];
		Assert.Equal((1f, 0f, 1f), (a1.Velocity.x, a1.Velocity.y, a1.Velocity.z));
		// A known agent keeps its old health 90 and ammo 40 as the previous values.
		Assert.Equal((70, 90, 30, 40), (a1.Health, a1.HealthPrev, a1.Ammo, a1.AmmoPrev));
	}

	[Fact]
	public void UpdateInfoTracksNewKnownAndVanishedObjects()
	{
		var data = new GameData(null);
		// No agents, then two objects, each keyed by the first number of its triple.
		data.updateInfo(Message("AGL 0 2 1 1003 (8, 0, 8) 2 1001 (16, 0, 16)"));
		Assert.True(data.InfoUpdated && data.PendingToRender[2] && data.StillInGame[2]);
		// Object 1 is absent here, so it is marked gone, while the new object 3 waits to be
		// rendered.
		data.updateInfo(Message("AGL 0 2 2 1001 (24, 0, 16) 3 1002 (32, 0, 8)"));
		Assert.False(data.StillInGame[1]);
		Assert.True(data.StillInGame[2] && data.StillInGame[3] && data.PendingToRender[3]);
		// Position 24 divided by 8 gives 3.
		Assert.Equal(3f, data.DynObjects[2].Position.x);
	}

	[Fact]
	public void MoveTargetsFollowThePositionAndHeading()
	{
		using var m = new Match();
		m.Run("wait 0");
		// Sets the controlled agent directly, without a server.
		m.Client.GameInfo.updateInfo(Message("AGL 1 A1 1 100 100 50 0 (84, 0, 44) (0, 0, 0) (0, 0, 8) 0"));
		m.Client.NameSelected = "A1";
		m.Run("key B");
		CControl control = m.Client.GetComponent<CControl>();
		// The method is private, so reflection calls it with the client and a direction.
		MethodInfo move = typeof(CControl).GetMethod("calculate_new_position", BindingFlags.Instance | BindingFlags.NonPublic);
		var targets = new[] { "up", "left", "right", "down" }.Select(d => move.Invoke(control, new object[] { m.Client, d }));
		// Targets are expected in the order up, left, right, down.
		Assert.Equal(new[] { "move,80,72", "move,88,72", "move,72,72", "move,80,8" }, targets);
	}

	[Fact]
	public void AClickThatMatchesNoAgentClearsTheSelection()
	{
		using var m = new Match();
		m.Connect();
		PlayerLoop.Click(m.Model("A1"));
		Assert.Contains("AGENT:A1", m.Run("wait 0"));
		// A click on the flag, which is no agent, clears the selection.
		GameObject.Find("ClientRender").SendMessage("ObjectClicked", GameObject.Find("Flag(Clone)"));
		Assert.DoesNotContain("AGENT:", m.Run("wait 0"));
	}

	[Fact]
	public void MSwitchesNoCameraWithoutAControlledAgent()
	{
		using var m = new Match();
		m.Connect();
		PlayerLoop.Click(m.Model("A1"));
		// Selection alone is not control, so M keeps the main camera.
		Assert.Contains("camera: Main Camera" + Environment.NewLine, m.Run("key M"));
	}

	[Fact]
	public void Key1AndEStopTheHitAnimationAndTheSounds()
	{
		using var m = new Match();
		m.Connect();
		m.Run("key Alpha1 E");
		m.Printed.GetStringBuilder().Clear();
		Animation x1 = m.Model("X1").GetComponent<Animation>();
		bool hit = false;
		// Any frame showing the hit animation latches the flag. Polling ends where the feature
		// test saw the shot and reload.
		m.Until(_ => (hit |= x1.IsPlaying("soldierHitFront")) || m.Client.GameInfo.Agents["A1"].Ammo == 60);
		Assert.False(hit);
		// With sounds off, nothing is printed.
		Assert.Equal(string.Empty, m.Printed.ToString());
	}

	[Fact]
	public void ConnectWithNoAddressOrNoServerStaysOnTheConnectScreen()
	{
		using var m = new Match();
		// With an empty address nothing starts.
		Assert.Contains("IP Remote: ", m.Run("press Connect"));
		Assert.DoesNotContain("STARTING", m.Logged);
		// Nothing listens on this address at the game port, so the connect fails and is logged.
		m.Run("type IP 127.0.0.2");
		m.Run("press Connect");
		Assert.Contains("IP Remote: ", m.Run("wait 0"));
		Assert.Contains("(connectToJGomas: ", m.Logged);
	}

	[Fact]
	public void TheReaderThreadEndsWhenTheServerClosesTheConnection()
	{
		using var m = new Match();
		var listener = new TcpListener(IPAddress.Parse("127.0.0.2"), MatchServer.Port);
		listener.Start();
		var server = new Thread(() => {
			Socket s = listener.AcceptSocket();
			s.Send(Encoding.ASCII.GetBytes("JGOMAS"));
			// Reads the client's reply before sending the first three match lines, 150 ms apart.
			s.Receive(new byte[16]);
			foreach (string line in File.ReadLines("match.txt").Take(3)) {
				Thread.Sleep(150);
				s.Send(Encoding.ASCII.GetBytes(line));
			}
			Thread.Sleep(150);
			// Closing the send side gives the client's reader an end of stream, which it logs as
			// "Fin Hilo".
			s.Shutdown(SocketShutdown.Send);
		});
		server.Start();
		m.Run("type IP 127.0.0.2");
		m.Run("press Connect");
		// Joining first makes sure the shutdown happened before polling the log.
		server.Join();
		listener.Stop();
		m.Until(_ => m.Logged.Contains("Fin Hilo"));
	}

	[Fact]
	public void EscapeQuitsWithoutAConnection()
	{
		using var m = new Match();
		// Without a connection Escape still stops the loop and logs no exception.
		m.Run("key Escape");
		Assert.False(PlayerLoop.Running);
		Assert.DoesNotContain("Exception", m.Logged);
	}
}
