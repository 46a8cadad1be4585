using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The tests share the engine's static state and the servers' fixed ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example's scene on the stand-in engine, with the stand-in game server (the sample match)
/// and ACC listening for the whole run; what the engine prints is kept for the test.
/// </summary>
public sealed class Match : IDisposable
{
	static readonly StringWriter serverText = new StringWriter();
	static readonly TextWriter serverLog = TextWriter.Synchronized(serverText);
	readonly TextWriter console = Console.Out;
	readonly TextWriter error = Console.Error;
	readonly int serverStart;

	public readonly StringWriter Printed = new StringWriter();
	readonly StringWriter logged = new StringWriter();

	static Match()
	{
		string[] match = File.ReadAllLines("match.txt").Where(l => l.Trim() != string.Empty).ToArray();
		// The threads must not touch a static field of this class before this constructor ends.
		TextWriter log = serverLog;
		new Thread(() => MatchServer.Serve(match, 150, log)) { IsBackground = true }.Start();
		new Thread(() => Acc.Serve(log)) { IsBackground = true }.Start();
		for (int i = 0; i < 1000 && (!Server.Contains("ACC on") || !Server.Contains("game server on")); i++) {
			Thread.Sleep(10);
		}
	}

	public Match()
	{
		serverStart = Server.Length;
		Console.SetOut(Printed);
		Console.SetError(TextWriter.Synchronized(logged));
		Host.BuildScene();
	}

	static string Server
	{
		get { lock (serverLog) { return serverText.ToString(); } }
	}

	/// <summary>What the servers printed since this test began.</summary>
	public string ServerSaid
	{
		get { return Server.Substring(serverStart); }
	}

	/// <summary>What the scripts logged since this test began.</summary>
	public string Logged
	{
		get { lock (Console.Error) { return logged.ToString(); } }
	}

	public ClientRender Client
	{
		get { return GameObject.Find("ClientRender").GetComponent<ClientRender>(); }
	}

	public string Run(string command)
	{
		return Host.Run(command);
	}

	public string Connect()
	{
		Run("type IP 127.0.0.1");
		Run("press Connect");
		return Run("wait 0");
	}

	/// <summary>Runs frames until the condition holds, for at most ten seconds.</summary>
	public string Until(Func<string, bool> done)
	{
		string screen = Run("wait 0");
		for (int i = 0; i < 200 && !done(screen); i++) {
			screen = Run("wait 0.05");
		}
		Assert.True(done(screen), screen);
		return screen;
	}

	/// <summary>Selects and controls the agent by clicking its model, then B.</summary>
	public GameObject Control(string agent)
	{
		GameObject model = Model(agent);
		PlayerLoop.Click(model);
		Run("key B");
		return model;
	}

	public GameObject Model(string agent)
	{
		ClientRender c = Client;
		return new[] { c.SoldierAgents, c.MedicAgents, c.FieldOpsAgents }.First(m => m.ContainsKey(agent))[agent];
	}

	public static int Count(string prefix)
	{
		return PlayerLoop.Objects.Count(g => g.name.StartsWith(prefix));
	}

	public void Dispose()
	{
		Run("key Escape");
		Console.SetOut(console);
		Console.SetError(error);
	}
}
