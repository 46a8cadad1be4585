/*
 * Turns key presses into orders and sends them to the agent platform over one TCP socket, as
 * hand-built HTTP POST requests. Update polls the ClientRender object until its C_state reports 1,
 * then connects. Once connected, each key press builds an ACL inform with Generate_ACL, measures
 * its ASCII byte length, and builds the XML envelope with that length. It then joins
 * Generate_Header and Generate_Content and sends the result. Both generators read the shared
 * info_message and env_message fields, so those must be set before either is called. The P key
 * opens an on-screen form, drawn by OnGUI, for a free-text inform to another agent.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class CControl : MonoBehaviour {

    /// <summary>
    /// Overwritten from scriptCR.NameControlled on every connected frame, and by
    /// calculate_new_position.
    /// </summary>
    public string agent_name;
    /// <summary>
    /// pressed_key and action_selected only record the last key handled. info_message holds the ACL
    /// body, env_message the XML envelope, and http_message the full request last sent.
    /// </summary>
    public string pressed_key;
    public string info_message;
    public string env_message;
    public string com_message;
    public string http_message;

    /// <summary>
    /// A new socket is created for each connection attempt. It is closed on a failed connect, in
    /// Reconnect and on application quit.
    /// </summary>
    private Socket clientSocket = null;
    private IPAddress JGOMASip = null;
    private IPEndPoint ipEndPoint = null;

    // Conexion con JGOMAS
    private int connection_state = 0; // 0=Not connected, 1 = connected to the acc.

    /// <summary>
    /// Copied from scriptCR.C_state on each frame while connection_state is 0.
    /// </summary>
    private int connection_state_JGomas;  //  0: not-connected , 1:connected to the JGOmas

    private Thread infoManager;

    // Variables de la conexion con el servidor
    private string jgomasIP = string.Empty;
    /// <summary>
    /// Used both for the socket endpoint and for the Host header.
    /// </summary>
    private int port = 7778;  

    private string action_selected = string.Empty;

    /// <summary>
    /// Holds "name,x,z" captured when P is pressed. OnGUI appends it to the message content when
    /// Send is clicked.
    /// </summary>
    private string sender_message = string.Empty;

    /// <summary>
    /// Set by the P key in Update and cleared after Send in OnGUI. While it is true, OnGUI draws
    /// the message form.
    /// </summary>
    private bool pMessage = false;
    private string toName = string.Empty;
    private string cMessage = string.Empty;

    // The GameObject representing the client
    public GameObject clientR;

    // The script in the game representing the client
    public ClientRender scriptCR;


    //accessor
    public Socket ClientSocket
    {
        get
        {
            return this.clientSocket;
        }
    }


    public string ASelected
    {
        get
        {
            return this.action_selected;
        }
    }

    /// <summary>
    /// Builds the two-part multipart body: an application/xml part carrying env_message, then an
    /// application/text part carrying info_message. The boundary must match the one Generate_Header
    /// writes in Content-Type, or the receiver cannot split the parts.
    /// </summary>
    private string Generate_Content(){

        //create the boundaries for the different part/envelopes of the MIME message

        string boundary="a36869921a26b9d812878a42b8fc2cd";
   
        // Text before the first boundary is a MIME preamble, which receivers skip.
        string MIMEMessage="This is not part of the MIME multipart encoded message.\r\n";

        // Content and the ACL message are created before the Content Type

        MIMEMessage=MIMEMessage + "--" +boundary + "\r\n";// Inicio de bloque

        MIMEMessage+="Content-Type: application/xml\r\n";

        // content difference between line

        MIMEMessage+="\r\n";//end of the header or blank line

        MIMEMessage+=env_message;// the env_message must be generate before in the method update

        //second part

        MIMEMessage=MIMEMessage + "\r\n--" +boundary + "\r\n";// block beginning

        MIMEMessage+="Content-Type: application/text\r\n";

    

        MIMEMessage+="\r\n";//end of the header or blank line

        MIMEMessage+=info_message;// ACL inform message also generated in the update 

        // The trailing "--" makes this the closing delimiter, after which no further part follows.
        MIMEMessage=MIMEMessage + "\r\n--" +boundary + "--\r\n";// end of the block

        MIMEMessage+="\r\n\r\n";// Two blank

	    return MIMEMessage;

    }

    /// <summary>
    /// Builds the request line and headers. Content-Length is found by calling Generate_Content a
    /// second time and counting its ASCII bytes. It therefore matches the body appended after the
    /// header only if info_message and env_message do not change between the two calls. Update and
    /// OnGUI make both calls in one expression, so they do match.
    /// </summary>
    private string Generate_Header(String hostDestiny, int portDestiny){

//Content for mime

        string boundary="a36869921a26b9d812878a42b8fc2cd";// this is necesary to contain the contain. The general structure vlow

        // Request header the request type is POST

        string HTTPMessage="POST ";

        HTTPMessage= HTTPMessage + "http://" + jgomasIP + "/acc";// destination 

        HTTPMessage+=" HTTP/1.1\r\n";

  

        //General header

        HTTPMessage=HTTPMessage + "Cache-Control: no-cache" + "\r\n"; //general header

        HTTPMessage=HTTPMessage + "Mime-Version: 1.0" + "\r\n"; //general header



        //Request Header

        HTTPMessage=HTTPMessage + "Host: ";

        HTTPMessage=HTTPMessage + hostDestiny + ":" + portDestiny + "\r\n"; //host

        //Entity header

        HTTPMessage=HTTPMessage + "Content-Type: multipart/mixed ; boundary=\"" +boundary + "\"\r\n";//boundary to contain the different parts

        HTTPMessage=HTTPMessage + "Content-Length: ";

        // For example, if the generated body is 900 characters long, the header line reads
        // "Content-Length: 900".
        int totalLength=Encoding.ASCII.GetByteCount(Generate_Content());// The envelope is different in length with each message

        HTTPMessage=HTTPMessage + totalLength + "\r\n";

        HTTPMessage = HTTPMessage + "Connection: Keep-Alive" +"\r\n";// General Header

        

        // The blank line ends the headers; everything after it is the body counted above.
        HTTPMessage=HTTPMessage + "\r\n";//End of the header, there must be a blank line

        return HTTPMessage;

    }

    /// <summary>
    /// Builds the XML transport envelope. agent_name is written as both the to and the
    /// intended-receiver agent, and the from agent is always named Unity. largo becomes
    /// payload-length and date_now becomes date. All values are concatenated without XML escaping.
    /// </summary>
    private string Generate_Envelope(string jgomasIP,string agent_name,int largo,  string date_now){

        string MIMEMessage="<?xml version=\"1.0\"?>\n";

MIMEMessage=MIMEMessage + "<envelope>";

MIMEMessage=MIMEMessage + "<params index=\"1\">";

        MIMEMessage=MIMEMessage + "<to>";



        MIMEMessage=MIMEMessage + "<agent-identifier>";

        MIMEMessage=MIMEMessage + "<name>" +  agent_name + "@" + jgomasIP + ":1099/JADE</name>";

       MIMEMessage=MIMEMessage + "<addresses>";

         MIMEMessage=MIMEMessage + "<url>" +"http://";

         MIMEMessage=MIMEMessage+ jgomasIP + ":7778/acc</url>";

        MIMEMessage=MIMEMessage + "</addresses>";

        MIMEMessage=MIMEMessage + "</agent-identifier>";

        MIMEMessage=MIMEMessage + "</to>";

       //from

        MIMEMessage=MIMEMessage + "<from>";

        MIMEMessage=MIMEMessage + "<agent-identifier>";

       MIMEMessage=MIMEMessage + "<name>" + "Unity" +"@" + jgomasIP + ":1099/JADE</name> ";

        MIMEMessage=MIMEMessage + "<addresses>";

        MIMEMessage=MIMEMessage + "<url>"+ "http://";

        MIMEMessage=MIMEMessage + jgomasIP + ":7778/acc</url>";

        MIMEMessage=MIMEMessage + "</addresses>";

        MIMEMessage=MIMEMessage + "</agent-identifier>";

        MIMEMessage=MIMEMessage + "</from> ";

        // The caller passes the ASCII byte count of info_message, so the envelope states the size
        // of the ACL part.
        MIMEMessage=MIMEMessage +"<payload-length>" + largo + "</payload-length>";

        MIMEMessage=MIMEMessage + "<acl-representation>fipa.acl.rep.string.std</acl-representation>";

        MIMEMessage=MIMEMessage + "<date>" + date_now + "</date>";

        MIMEMessage=MIMEMessage + "<intended-receiver>";

        MIMEMessage=MIMEMessage + "<agent-identifier>";

        MIMEMessage=MIMEMessage + "<name>" + agent_name+ "@" + jgomasIP + ":1099/JADE</name>";

        MIMEMessage=MIMEMessage + "<addresses>";

        MIMEMessage=MIMEMessage + "<url>"+ "http://" ;

        MIMEMessage=MIMEMessage + jgomasIP + ":7778/acc</url>";

        MIMEMessage=MIMEMessage + "</addresses>";

       MIMEMessage=MIMEMessage + "</agent-identifier>";

        MIMEMessage=MIMEMessage + "</intended-receiver>";

        MIMEMessage=MIMEMessage + "</params>";

      MIMEMessage=MIMEMessage + "</envelope>";

        return MIMEMessage;

    }

/// <summary>
/// Every order is an INFORM whose content is wrapped as order(...). content is placed inside a
/// quoted string, with its double quotes escaped.
/// </summary>
private string Generate_ACL(string jgomasIP,string agent_name, string content){
// Always is a inform when unity agent sends something to java agent

        string inform_ACL=
"(INFORM\r\n" + 
" :sender ( agent-identifier :name \"Unity@"+ jgomasIP + ":1099/JADE\" :addresses (sequence http://"+jgomasIP+":7778/acc ))\r\n" +
" :receiver (set ( agent-identifier :name \"" + agent_name + "@"+ jgomasIP+":1099/JADE\" :addresses (sequence http://"+jgomasIP+":7778/acc )) )\r\n"+ 
" :content \"order(" + content.Replace("\"", "\\\"") + ")\"\r\n"+

         " :language AgentSpeak\r\n" +  
         " :conversation-id ORDER\r\n)";

         // For example, content "move,80,72" produces the line :content "order(move,80,72)".
         return inform_ACL;

    }


    /// <summary>
    /// IPAddress.Parse sits outside the try, so a malformed address throws out of this method. A
    /// failed Connect is logged, its socket closed, and connection_state stays 0, so Update tries
    /// again on the next frame.
    /// </summary>
    private void connectToJGOMAS_ACC()
    {
        JGOMASip = IPAddress.Parse(jgomasIP);
        ipEndPoint = new IPEndPoint(JGOMASip, this.port);
        // Fetches a socket policy from the same host and port before connecting; its return value
        // is not checked.
        Security.PrefetchSocketPolicy(jgomasIP,port);
 
        // A fresh socket is needed here because Reconnect and the failure path close the previous
        // one, and a closed socket cannot connect again.
        this.clientSocket = new Socket(AddressFamily.InterNetwork,SocketType.Stream, ProtocolType.Tcp);

        try
        {
            clientSocket.Connect(ipEndPoint);

            this.connection_state = 1;

            Debug.Log("Connected to JGOMAS ACC");
            
        }
        catch (Exception e)
        {
            Debug.Log("(connectToJGomas_ACC: " + e);
            clientSocket.Close();
        }
    }

    /// <summary>
    /// Sends synchronously on the calling frame. On any exception it logs the error and calls
    /// Reconnect, but the message that failed is not sent again.
    /// </summary>
    private void sendMessage_acc(String message)
    {
        // Encoding.ASCII turns each non-ASCII character into a single '?' byte. The byte count
        // therefore stays equal to the GetByteCount used for Content-Length, apart from the
        // newline appended here.
        byte[] ba = Encoding.ASCII.GetBytes(message + "\n");

        // Begin sending the data to the remote device.

        try
        {
            this.clientSocket.Send(ba); //along with this sentence Tcp Http sent the information.

        }
        catch (Exception e)
        {
            Debug.Log("(sendMessage_acc Socket error: " + e);


            // There is something wrong with the connection, perhaps the service is down so that it is needed to restart jgomas:
		// Close socket and open socket again.

            this.Reconnect();
        }
    }

    void OnApplicationQuit()
    {
        closeConnection();
    }

    public void closeConnection()
    {

        Debug.Log("Close connection CControl");

        // The null check covers quitting before any connection attempt has created a socket.
        if (this.clientSocket != null)
            this.clientSocket.Close();
    }

    
    void Start(){
    
    }

/// <summary>
/// Closes the current socket and runs the full connect sequence again, using the jgomasIP stored
/// earlier.
/// </summary>
void Reconnect()
{
	Debug.Log("RESTARTING 2PORT");

	// Close connection
	this.closeConnection();

	// Open connection
	this.connectToJGOMAS_ACC();

}


    /// <summary>
    /// Looks up the controlled agent in scriptCR.GameInfo.Agents and turns its heading into an
    /// angle with Atan2(x, z). That angle is measured from +z toward +x, so Sin gives the x step
    /// and Cos the z step. The method then moves 4 units along the chosen direction, truncates each
    /// coordinate, multiplies it by 8 and returns "move,x,z". Example: position (10.2, 0, 5.9) with
    /// heading (0, 0, 1) gives angle 0. With "up", Pz becomes 9.9, so the result is "move,80,72".
    /// </summary>
    private string calculate_new_position(ClientRender clientRender, string direction)
    {
        float angle;
        float Px, Pz;
        string info;
        int c_position_x;
        int c_position_z;

        info = "move,";

        agent_name = clientRender.NameControlled;
        Agent controlled_agent =  clientRender.GameInfo.Agents[agent_name];

        angle = Mathf.Atan2(controlled_agent.Heading.x,controlled_agent.Heading.z);
        Px = controlled_agent.Position.x;
        Pz = controlled_agent.Position.z;

        switch (direction)
        {
            case "up"://forward
                Px += Mathf.Sin(angle) * 4f;
                Pz += Mathf.Cos(angle) * 4f;
                // The cast applies to Px before the multiplication, so the fraction is dropped
                // first: 10.7 becomes 10, then 80, not 85.6.
                c_position_x = ((int)(Px) * 8);
                c_position_z = ((int)(Pz) * 8);
                info += c_position_x + "," + c_position_z;
                break;

            case "left":// left is negative
                // "left" adds 0.314 radians to the angle, "right" subtracts 0.3145 and "down" adds
                // 3.14, roughly a half turn, before the 4-unit step.
                angle = angle + 0.314f;
                Px += Mathf.Sin(angle) * 4f;
                Pz += Mathf.Cos(angle) * 4f;
                c_position_x = ((int)(Px) * 8);
                c_position_z = ((int)(Pz) * 8);
                info += c_position_x + "," + c_position_z;
                break;

            case "right":// right is plus
                angle = angle - 0.3145f;
                Px += Mathf.Sin(angle) * 4f;
              

Pz += Mathf.Cos(angle) * 4f;
                c_position_x = ((int)(Px) * 8);
                c_position_z = ((int)(Pz) * 8);
                info += c_position_x + "," + c_position_z;
                break;

            case "down":// down is half a circle
                angle = angle + 3.14f;
                Px += Mathf.Sin(angle) * 4f;
                Pz += Mathf.Cos(angle) * 4f;
                c_position_x = ((int)(Px) * 8);
                c_position_z = ((int)(Pz) * 8);
                info += c_position_x + "," + c_position_z;
                break;

          // Any other direction takes no step and reports the current position.
          default:
                c_position_x = ((int)(Px) * 8);
                c_position_z = ((int)(Pz) * 8);
                info += c_position_x + "," + c_position_z;
                break;
        }
        return info;
    }
    // Update is called once per frame
    void Update () {
        // Each frame runs in two phases: first connect if not yet connected, then, if connected,
        // turn this frame's key presses into messages.
        DateTime now;
        String date_now, day, month, year, hour, minute, second, mil;
        String content;

        byte[] ba;
        int largo;

        // The connection waits for ClientRender's C_state to equal 1. jgomasIP is taken from its
        // access_jgomasip at that moment.
        if (this.connection_state == 0)
        {
            // Recuperamos el script del GameObject
            this.clientR = GameObject.Find("ClientRender");
            this.scriptCR = clientR.GetComponent<ClientRender>();

            this.connection_state_JGomas = scriptCR.C_state;

            if (connection_state_JGomas == 1)
            {
                this.jgomasIP = scriptCR.access_jgomasip;
                this.connectToJGOMAS_ACC();
            }
        }

        // This is a separate if, not an else, so a connect that succeeds above lets key handling
        // run in the same frame.
        if (connection_state == 1)    //Conectado en el acc
        {
            // date generations

            now = System.DateTime.Now;

            day = now.Day.ToString("00");
            month = now.Month.ToString("00");
            year = now.Year.ToString("0000");
            hour = now.Hour.ToString("00");
            minute = now.Minute.ToString("00");
            second = now.Second.ToString("00");
            mil = now.Millisecond.ToString("000");

            // Concatenates fixed-width fields for year, month, day, the letter Z, hour, minute,
            // second and milliseconds, giving 18 characters of local time from DateTime.Now.
            date_now = year + month + day + "Z" + hour + minute + second + mil;


            // Data sended to the Game
            this.clientR = GameObject.Find("ClientRender");
            this.scriptCR = clientR.GetComponent<ClientRender>();

            agent_name= scriptCR.NameControlled;

            // Keys are handled only while a controlled agent name exists.
            if (agent_name != null)
            {

                // Every key runs the same pipeline in this order: ACL into info_message, its byte
                // length, envelope into env_message, then header plus content. Keys pressed in the
                // same frame each send their own request.
                if (Input.GetKeyDown(KeyCode.V))
                {
                    this.pressed_key = "V";
                    this.action_selected = " SHOT";
                    info_message = Generate_ACL(jgomasIP, agent_name, "shot");

                    // envelope

                    ba = Encoding.ASCII.GetBytes(info_message);
                    // largo becomes the payload-length written in the envelope.
                    largo = ba.Length;
                    env_message = Generate_Envelope(jgomasIP, agent_name, largo, date_now);

                    //MIME

                    http_message = Generate_Header(jgomasIP, port) + Generate_Content();
                    sendMessage_acc(http_message);

                    Debug.Log(http_message);
                }
                if (Input.GetKeyDown(KeyCode.Z))
                {
                    this.pressed_key = "Z";
                    this.action_selected = " CALL FOR BACKUP";

                    info_message = Generate_ACL(jgomasIP, agent_name, "help");

// Envelope
                    ba = Encoding.ASCII.GetBytes(info_message);
                    largo = ba.Length;
                    env_message = Generate_Envelope(jgomasIP, agent_name, largo, date_now);

                    //MIME
                    http_message = Generate_Header(jgomasIP, port) + Generate_Content();
                    sendMessage_acc(http_message);

                    Debug.Log(http_message);
                }
                if (Input.GetKeyDown(KeyCode.X))
                {
                    this.pressed_key = "X";
                    this.action_selected = " CALL FOR AMMO";

                    info_message = Generate_ACL(jgomasIP, agent_name, "ammo");

// Envelope
                    ba = Encoding.ASCII.GetBytes(info_message);
                    largo = ba.Length;
                    env_message = Generate_Envelope(jgomasIP, agent_name, largo, date_now);

//MIME
                    http_message = Generate_Header(jgomasIP, port) + Generate_Content();
                    sendMessage_acc(http_message);

                    Debug.Log(http_message);
                }
                if (Input.GetKeyDown(KeyCode.C))
                {
                    this.pressed_key = "C";
                    this.action_selected = " CALL FOR MEDIC";

                    info_message = Generate_ACL(jgomasIP, agent_name, "medical");

// Envelope
                    ba = Encoding.ASCII.GetBytes(info_message);
                    largo = ba.Length;
                    env_message = Generate_Envelope(jgomasIP, agent_name, largo, date_now);

//MIME
                    http_message = Generate_Header(jgomasIP, port) + Generate_Content();
                    sendMessage_acc(http_message);

                    Debug.Log(http_message);
                }

                if (Input.GetKeyDown(KeyCode.J))
                {
                    this.pressed_key = "J";
                    this.action_selected = " TURN LEFT";
                    // calculate position tactic turning
                    content = calculate_new_position(scriptCR, "left");

                    Debug.Log("J " + content);
                    info_message = Generate_ACL(jgomasIP, agent_name, content);

//envelope
                    ba = Encoding.ASCII.GetBytes(info_message);
                    largo = ba.Length;
                    env_message = Generate_Envelope(jgomasIP, agent_name, largo, date_now);

//MIME
                    http_message = Generate_Header(jgomasIP, port) + Generate_Content();
                    sendMessage_acc(http_message);

                    Debug.Log(http_message);
                }
                if (Input.GetKeyDown(KeyCode.K))
                {
                    this.pressed_key = "K";
                    this.action_selected = " TURN BACK";

                    // calculate position tactic turning
                    content = calculate_new_position(scriptCR, "down");

                    Debug.Log("K " + content);
                    info_message = Generate_ACL(jgomasIP, agent_name, content);

// envelope

                    ba = Encoding.ASCII.GetBytes(info_message);
                    largo = ba.Length;
                    env_message = Generate_Envelope(jgomasIP, agent_name, largo, date_now);

// MIME
                    http_message = Generate_Header(jgomasIP, port) + Generate_Content();
                    sendMessage_acc(http_message);

                    Debug.Log(http_message);
                }
                if (Input.GetKeyDown(KeyCode.L))
                {
                    this.pressed_key = "L";
                    this.action_selected = " TURN RIGHT";

                    // calculate position tactic turning
                    content = calculate_new_position(scriptCR, "right");

                    Debug.Log("L " + content);
                    info_message = Generate_ACL(jgomasIP, agent_name, content);

//Envelope
                    ba = Encoding.ASCII.GetBytes(info_message);
                    largo = ba.Length;
                    env_message = Generate_Envelope(jgomasIP, agent_name, largo, date_now);

// MIME
                    http_message = Generate_Header(jgomasIP, port) + Generate_Content();
                    sendMessage_acc(http_message);

                    Debug.Log(http_message);
                }
                if (Input.GetKeyDown(KeyCode.I))
                {
                    this.pressed_key = "I";
                    this.action_selected = " GO FORWARD";

                    // calculate position tactic turning
                    content = calculate_new_position(scriptCR, "up");

                    Debug.Log("I " + content);
                    info_message = Generate_ACL(jgomasIP, agent_name, content);

//enveloppe
                    ba = Encoding.ASCII.GetBytes(info_message);
                    largo = ba.Length;
                    env_message = Generate_Envelope(jgomasIP, agent_name, largo, date_now);

// MIME
                    http_message = Generate_Header(jgomasIP, port) + Generate_Content();
                    sendMessage_acc(http_message);

                    Debug.Log(http_message);
                }
              
                // G only copies the controlled name into scriptCR.NameSelected; it sends nothing.
                if (Input.GetKeyDown(KeyCode.G))
                {
		            this.pressed_key = "G";

                    // geting around the process of changing the name selected
                    // using the interface button

                    scriptCR.NameSelected = agent_name;
                }

                if (Input.GetKeyDown(KeyCode.P))
                {
                    // P captures the agent's lowercased name and its truncated, scaled position
                    // into sender_message, then shows the form. Nothing is sent until Send is
                    // clicked in OnGUI.
                    Agent controlled_agent = scriptCR.GameInfo.Agents[agent_name];

                    int pos_x = (int)controlled_agent.Position.x * 8;
                    int pos_z = (int)controlled_agent.Position.z * 8;

                    

                    sender_message = agent_name.ToLower() + "," + pos_x + "," + pos_z;
                    this.pMessage = true;
                    Debug.Log("P");
                }
            }
        }
        // Replaces a null name with a single space after this frame's key handling.
        if (agent_name == null)
        {
            this.agent_name = " ";
        }
	}

/// <summary>
/// While pMessage is set, draws the To and Content fields near the bottom-left. Each TextField call
/// returns the edited text, which is stored back so typing persists across frames. Send addresses
/// both the ACL receiver and the envelope to toName, then hides the form. toName and cMessage are
/// not cleared, so the next form opens with the previous text.
/// </summary>
void OnGUI(){
        String content = string.Empty;
        if (this.pMessage)
        {
            // Controls are stacked upward from the screen bottom, at 105, 85, 65, 45 and 25
            // pixels.
            GUI.Label(new Rect(10, Screen.height-105, 100, 20), "To");

            toName = GUI.TextField(new Rect(10, Screen.height-85, 100, 20), this.toName);

            GUI.Label(new Rect(10, Screen.height - 65, 100, 20), "Content");

            cMessage = GUI.TextField(new Rect(10, Screen.height - 45, 100, 20), this.cMessage);

            if (GUI.Button(new Rect(10, Screen.height - 25, 40, 20), "Send"))
            {
                if (agent_name!=null){
                    DateTime now;
                    String date_now, day, month, year, hour, minute, second, mil;

//date generations

                    now = System.DateTime.Now;

                    day = now.Day.ToString("00");
                    month = now.Month.ToString("00");
                    year = now.Year.ToString("0000");
                    hour = now.Hour.ToString("00");
                    minute = now.Minute.ToString("00");
                    second = now.Second.ToString("00");
                    mil = now.Millisecond.ToString("000");

                    date_now = year + month + day + "Z" + hour + minute + second + mil;

                    // For example, cMessage "hold" and sender_message "a1,80,72" give
                    // "inform,hold,a1,80,72", which Generate_ACL wraps as order(...).
                    content = "inform," + cMessage + "," + sender_message;
                    info_message = Generate_ACL(jgomasIP, toName, content);

//envelope

                    byte[] ba = Encoding.ASCII.GetBytes(info_message);
                    int largo = ba.Length;
                    env_message = Generate_Envelope(jgomasIP, toName, largo, date_now);

//MIME
                    http_message = Generate_Header(jgomasIP, port) + Generate_Content();
                    sendMessage_acc(http_message);

                    Debug.Log(http_message);

                    Debug.Log("GUI button pressed...");

                    this.pMessage = false;
                }

            }
        }

    }
}
