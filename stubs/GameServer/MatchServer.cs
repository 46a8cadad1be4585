// Stand-in for the game server: not the real server. On 127.0.0.1:8001 it sends the welcome, waits
// for READY, then sends the lines of a match file, each as it stands and with a pause before it so
// that each arrives in a Receive of its own. It prints what the client sends and closes on QUIT.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class MatchServer
{
	public const int Port = 8001;

	/// <summary>GameServer MATCH_FILE [PAUSE_MS]: the game server here and the ACC beside it.</summary>
	public static void Main(string[] args)
	{
		var log = TextWriter.Synchronized(Console.Out);
		var match = File.ReadAllLines(args[0]).Where(l => l.Trim() != string.Empty).ToArray();
		new Thread(() => Acc.Serve(log)) { IsBackground = true }.Start();
		Serve(match, args.Length > 1 ? int.Parse(args[1]) : 500, log);
	}

	/// <summary>Plays the whole match to every client that connects.</summary>
	public static void Serve(string[] match, int pauseMs, TextWriter log)
	{
		var listener = new TcpListener(IPAddress.Loopback, Port);
		listener.Start();
		log.WriteLine("game server on " + listener.LocalEndpoint);
		while (true) {
			Socket client = listener.AcceptSocket();
			new Thread(() => Play(client, match, pauseMs, log)) { IsBackground = true }.Start();
		}
	}

	static void Play(Socket client, string[] match, int pauseMs, TextWriter log)
	{
		var said = new BlockingCollection<string>();
		new Thread(() => Listen(client, said, log)) { IsBackground = true }.Start();
		try {
			client.Send(Encoding.ASCII.GetBytes("JGOMAS game server stand-in"));
			string line = null;
			while (line != "READY" && said.TryTake(out line, Timeout.Infinite)) {
			}
			foreach (string message in line == "READY" ? match : new string[0]) {
				if (said.TryTake(out line, pauseMs) && line == "QUIT") {
					break;
				}
				client.Send(Encoding.ASCII.GetBytes(message));
				log.WriteLine("server: " + message);
			}
			while (line != "QUIT" && said.TryTake(out line, Timeout.Infinite)) {
			}
			// The end of the stream answers QUIT; the socket closes once the client has closed its side.
			client.Shutdown(SocketShutdown.Send);
			while (said.TryTake(out line, 5000)) {
			}
		} catch (Exception e) {
			log.WriteLine("server: " + e.Message);
		}
		client.Close();
		log.WriteLine("server: connection closed");
	}

	/// <summary>Each line the client sends, printed and handed on; the end of the stream ends it.</summary>
	static void Listen(Socket client, BlockingCollection<string> said, TextWriter log)
	{
		try {
			var reader = new StreamReader(new NetworkStream(client), Encoding.ASCII);
			for (string line; (line = reader.ReadLine()) != null;) {
				log.WriteLine("client: " + line);
				said.Add(line);
			}
		} catch (Exception) {
		}
		said.CompleteAdding();
	}
}
