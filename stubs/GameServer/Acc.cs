// Stand-in for the agent platform's ACC: not the real platform. On 127.0.0.1:7778 it reads each
// HTTP request (the headers, then a body of the Content-Length they declare) and prints the ACL
// message's receiver and :content, read as an ACL string.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public static class Acc
{
	public const int Port = 7778;

	public static void Serve(TextWriter log)
	{
		var listener = new TcpListener(IPAddress.Loopback, Port);
		listener.Start();
		log.WriteLine("ACC on " + listener.LocalEndpoint);
		while (true) {
			Socket client = listener.AcceptSocket();
			new Thread(() => Read(new NetworkStream(client, true), log)) { IsBackground = true }.Start();
		}
	}

	static void Read(Stream stream, TextWriter log)
	{
		try {
			using (stream) {
				while (true) {
					int length = 0;
					string line = ReadLine(stream);
					while (line == string.Empty) {
						line = ReadLine(stream);
					}
					for (; !string.IsNullOrEmpty(line); line = ReadLine(stream)) {
						if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) {
							length = int.Parse(line.Substring(15).Trim());
						}
					}
					if (line == null) {
						return;
					}
					var body = new byte[length];
					for (int read = 0; read < length;) {
						int n = stream.Read(body, read, length - read);
						if (n == 0) {
							return;
						}
						read += n;
					}
					string text = Encoding.ASCII.GetString(body);
					Match receiver = Regex.Match(text, ":receiver \\(set \\( agent-identifier :name \"([^\"]*)\"");
					Match content = Regex.Match(text, ":content \"((?:[^\"\\\\]|\\\\.)*)\"");
					log.WriteLine("ACC: receiver " + receiver.Groups[1].Value + " content " + content.Groups[1].Value.Replace("\\\"", "\""));
				}
			}
		} catch (IOException) {
		}
	}

	/// <summary>A line up to LF, without its CR; null at the end of the stream.</summary>
	static string ReadLine(Stream stream)
	{
		var line = new StringBuilder();
		for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte()) {
			if (b < 0) {
				return null;
			}
			line.Append((char)b);
		}
		return line.ToString().TrimEnd('\r');
	}
}
