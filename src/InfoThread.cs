using System;
using System.Text;
using System.Net.Sockets;
using UnityEngine;

public class InfoThread
{
	public GameData gameData;
	public ClientRender clientRender;
	private bool shouldStop;
	private string tWinner=string.Empty;
	
	public void processInfoMessage()
	{
		// A single Receive of up to 10025 bytes is treated as one whole message.
		Byte[] bytes = new Byte[10025];
		StringBuilder received = new StringBuilder();
		int bytesRead = 0;
		
		bytesRead = clientRender.ClientSocket.Receive(bytes);
		// Zero bytes: the server has closed the connection, so the thread stops.
		if (bytesRead == 0) {
			RequestStop();
			return;
		}
		received.AppendFormat("{0}",Encoding.ASCII.GetString(bytes,0,bytesRead));

		string[] fields = received.ToString().Split(' ');
		// A FINISH message takes the winner from field 7 when present and closes the connection; it
		// carries no agent data, so it is not passed to updateInfo.
		if (fields.Length > 1 && fields[1]=="FINISH") {
			if (fields.Length > 7) {
				tWinner = fields [7];
			}
			Debug.Log("FROM THREAD: going to close de connection.");
			clientRender.TeamWinner = tWinner;
			clientRender.closeConnection();
			return;
		}

		// Parentheses and commas are separators too, so vectors like "(x, y, z)" split into three
		// separate numbers.
		gameData.updateInfo (received.ToString ().Split (new char[]{ ' ', '(', ')', ',' }, StringSplitOptions.RemoveEmptyEntries));
	}
	
	public void run()
	{
		// Each loop iteration blocks in Receive, so RequestStop takes effect only after the next
		// message arrives.
		while(!shouldStop)
		{
			processInfoMessage();
		}
		Debug.Log("Fin Hilo");
	}
	
	public void RequestStop()
	{
		shouldStop=true;
	}
}
