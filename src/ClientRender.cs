/*
 * Renders a JGOMAS match in Unity as a TCP client. The Connect button in OnGUI parses the typed
 * IP, connects, answers a JGOMAS welcome with READY and reads the next server messages. It then
 * starts an InfoThread that shares this component and its GameData. Once connected, obstacle and
 * base tiles are drawn from map text files, and init waits for GameData to report fresh info
 * before creating the flag and one model per agent. Each frame, Update handles the keyboard and
 * asks GameData to update agents and objects, while updateModel, enterrar, createObjectInstance
 * and destroyPackModel move, bury, create and remove models. Server (x, z) becomes Unity (x - 0.6,
 * y, 31 - z + 0.4), so the z axis is flipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Threading;
using System.Runtime;
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// One MonoBehaviour holds the connection, camera, selection and model state. Start must run before
/// Connect is used, since after_connection and Update rely on the GameData and cameras it sets up.
/// </summary>
public class ClientRender: MonoBehaviour {

	// Conexión con JGomasS
	private string jgomasIP = string.Empty;
	/// <summary>
	/// TCP port of the server, combined with the typed IP in connectToJGOMAS.
	/// </summary>
	private int port = 8001;
	
	// Desplazamiento de los modelos respecto a las coordenadas del servidor
	private float offsetX = -0.6f;
	private float offsetZ = 0.4f;
	
	// Comandos iniciales de la conexión TCP/IP
	public const string TCP_COM = "COM";
    /// <summary>
    /// These are the first space-separated token of a received message, which receiveMessage
    /// switches on. AGL and TIME are recognised there but ignored.
    /// </summary>
    public const string TCP_AGL = "AGL";
    public const string TCP_MAP = "MAP";
    public const string TCP_TIME = "TIME";
	
    // Información básica del juego para el cliente
    private GameData gameData;
    /// <summary>
    /// gStyle draws the agent panels, winner banner and clock; gStyleHelp draws only the help
    /// pages.
    /// </summary>
    public GUIStyle gStyle = new GUIStyle();
	public GUIStyle gStyleHelp = new GUIStyle();
	private string action_selected = string.Empty;
	private string eWinner = string.Empty; // Almacena al equipo ganador.

	// Modelos del juego
	public GameObject soldierModelAllied;
	public GameObject soldierModelAxis;
	public GameObject medicModelAllied;
	public GameObject medicModelAxis;
	public GameObject fieldOpsModelAllied;
	public GameObject fieldOpsModelAxis;
    public GameObject ammoPackModel;
    public GameObject medicPackModel;
	public GameObject flagModel;
    public GameObject graveAxisModel;
    public GameObject graveAlliedModel;
	/// <summary>
	/// The single flag model, created in init from dynamic object 1 and moved by updateModel.
	/// </summary>
	private GameObject flagInstance;
	
    // Cámaras
    private Camera activeCamera;
	/// <summary>
	/// Only the active camera is enabled with its AudioListener. The swaps in Update and enterrar
	/// disable the old camera before enabling the new one, so one listener stays on.
	/// </summary>
	private Camera principalCamera;
    private Camera cenitalCamera;
	
	// Revisamos eventos de agentes y objetos del mapa
	private CControl PRCControl;
	private GameObject clientR;
	
	//Elementos del mundo: bases, arboles y datos sobre el sonido en el mapa.
    public GameObject tree;
	public GameObject bterrain;
    public bool endOfGame = false;
	
	// Socket TCP/IP
	private Socket clientSocket;
	private IPAddress JGOMASip;
	private IPEndPoint ipEndPoint;
	/// <summary>
	/// Set to 1 only after connectToJGOMAS succeeds; while it is 0, OnGUI shows the IP field and
	/// Connect button.
	/// </summary>
	private int connection_state = 0; // 0: no connected, 1: connected

	// Modelos de agentes.
    private Dictionary<string, GameObject> soldierAgents;
    private Dictionary<string, GameObject> medicAgents;
	private Dictionary<string, GameObject> fieldOpsAgents;

	/// <summary>
	/// Pack models keyed by dynamic-object id, filled by createObjectInstance and emptied by
	/// destroyPackModel.
	/// </summary>
	private Dictionary<int, GameObject> packModels;
	
	/// <summary>
	/// Name of the agent whose status panel is shown, or null for none. It is set by clicks and
	/// read by the B key.
	/// </summary>
	private string nameAgentInfo = null;
	/// <summary>
	/// Help page shown: 0 for none, 1 and 2 for the two pages.
	/// </summary>
	private int showHelpInfo = 0;
    
    // Animaciones y efectos de sonido
	public bool animateWhenHit = true;
	public AudioClip shootingSound;
	public AudioClip dyingSound;
	public AudioClip reloadSound;
	private bool soundEffects = true;
	
	// Información de la sesion, controlar tiempo de respawn.
	private string nameAgentControlled = null;
	/// <summary>
	/// initTime is stamped after the first message that follows the welcome. Update keeps dTime as
	/// the time since then for the clock.
	/// </summary>
	private System.DateTime initTime;
	private System.DateTime nowTime;
	private System.TimeSpan dTime;
	private bool showclock= false;
	
	// Gestión del hilo para actualizar la info del juego.
    private Thread infoManager;
    /// <summary>
    /// The worker run by infoManager. It holds references to this component and gameData and is
    /// stopped through RequestStop.
    /// </summary>
    private InfoThread infoThread;

  
	public Camera ActiveCamera {
		get {
			return this.activeCamera;
		}
		set {
			this.activeCamera = value;
		}
	}
	
	// Variable que almacena el nombre del equipo ganador.
	public string TeamWinner {
		// Empty means no winner yet; any other value makes OnGUI show the game-finished banner.
		get {
			return eWinner;
		}
		set {
			eWinner = value;
		}
	}

	// Nombre del agente seleccionado
	public string NameSelected {
		get {
			return nameAgentInfo;
		}
		set {
			nameAgentInfo = value;
		}
	}
	
	// Nombre del agente controlado
	public string NameControlled {
		// Set only by the B key in Update, as a copy of the selected name; enterrar compares dead
		// agents against it.
		get {
			return nameAgentControlled;
		}
	}
	
	// Dirección IP del servidor JGOMAS
	public string access_jgomasip { 
        get {
            return jgomasIP;
        } 
    }
	
	// Estado del cliente
    public int C_state { 
        // 0 before connecting, 1 after.
        get {
            return connection_state;
        } 
    }

	// Socket
    public Socket ClientSocket { 
        get {
            return clientSocket;
        } 
    }
	
	// Datos de juego
    public GameData GameInfo {
		get {
			return gameData;
		}
	}
	
	// Modelos de los agentes, según su especialidad.
	public Dictionary<string, GameObject> SoldierAgents {
		get {
			return this.soldierAgents;
		}
		set {
			this.soldierAgents = value;
		}
	}
	
	public Dictionary<string, GameObject> MedicAgents {
		get {
			return this.medicAgents;
		}
		set {
			this.medicAgents = value;
		}
	}
	
	public Dictionary<string, GameObject> FieldOpsAgents {
		get {
			return this.fieldOpsAgents;
		}
		set {
			this.fieldOpsAgents = value;
		}
	}
	
	public Dictionary<int, GameObject> PackModels {
		get {
			return this.packModels;
		}
		set {
			this.packModels = value;
		}
	}

	// Establece la conexión con el servidor
	private bool connectToJGOMAS() {
		// Only a literal IP is accepted; a host name fails TryParse and leaves the connect form
		// up.
		if (!IPAddress.TryParse(jgomasIP, out JGOMASip)) {
			UnityEngine.Debug.Log ("(connectToJGomas: not an IP address: " + jgomasIP);
			return false;
		}
		ipEndPoint = new IPEndPoint(JGOMASip, port);

		// Unity is asked to prefetch the socket policy from the same host and port before the IPv4
		// TCP socket is created.
		Security.PrefetchSocketPolicy(jgomasIP, port);
		clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		// A failed Connect is logged, its socket closed, and the connect screen stays.
		try {
			clientSocket.Connect(ipEndPoint);
		} catch (Exception e) {
			UnityEngine.Debug.Log ("(connectToJGomas: " + e);
			clientSocket.Close();
			return false;
		}
		// The welcome exchange runs before true is returned, even when the welcome does not start
		// with JGOMAS.
		receiveWelcomeMessage();
		return true;
	}
	
	//Envia un mensaje
    private void sendMessage(string message) {
		// Messages go out as ASCII with a newline appended, so READY is sent as 6 bytes.
		byte[] Buffer = Encoding.ASCII.GetBytes(message + "\n"); 
		clientSocket.Send(Buffer);
    }
	
	//Recibe un mensaje
    private void receiveMessage() {
        // One blocking Receive reads at most 10025 bytes, and whatever that call returns is
        // handled as one message.
        byte[] Buffer = new byte[10025];
        StringBuilder sb = new StringBuilder();
        int BytesRead = 0;

		BytesRead = clientSocket.Receive(Buffer);
        sb.AppendFormat("{0}", Encoding.ASCII.GetString(Buffer, 0, BytesRead));

		// The command is the text before the first space; for example, "COM FINISH" gives COM.
		string command = sb.ToString().Split(' ')[0];
		
		// Mensajes
		switch (command) {
			case TCP_COM:
				processConnectionMessage(sb.ToString());
				break;
			case TCP_AGL:
				break;
			case TCP_MAP:
				// The map name is the third space-separated token, so "MAP a b" gives "b".
				// drawMapBases and drawMapObstacles build their file names from it.
				gameData.MapName = sb.ToString().Split(' ')[2];
				Debug.Log("MAP RECEIVED: " + gameData.MapName);
				break;
			case TCP_TIME:
				break;
			default:
				UnityEngine.Debug.Log (command + ": Message not recognized: " + sb.ToString());
				break;
		}
    }
	
	// Recibe el mensaje de bienvenida
	private void receiveWelcomeMessage() {
        byte[] Buffer = new byte[100250];
        StringBuilder sb = new StringBuilder();
        int BytesRead = 0;

		BytesRead = clientSocket.Receive(Buffer);
        sb.AppendFormat("{0}", Encoding.ASCII.GetString(Buffer, 0, BytesRead));
		// READY is sent only when the first token is JGOMAS. Otherwise the mismatch is only logged
		// and connectToJGOMAS still returns true.
		Debug.Log ("WELCOME MESSAGE: " +  sb.ToString());
		
		// El texto se recibe en dos mensajes, asi que primero comprobamos que sea el correcto:
		if (sb.ToString().Split(' ')[0] != "JGOMAS"){
			Debug.Log("Not a valid welcome message");
		} else{
			// Se espera a que el servidor confirme que esta preparado.
			sendMessage("READY");
		}
	}
   
    // Procesa los mensajes de tipo COM.
    private void processConnectionMessage(string message) {
		// A second token of FINISH closes the connection, and any other COM message is only
		// logged. A message with no space throws on index 1.
		Debug.Log("CONNECTION MESSAGE: " + message);
		if (message.Split(' ')[1] == "FINISH"){
			closeConnection(); // JGOMAS ha terminado la partida.
		}
    }
  
    // Solicita el mapa de juego.
	private void requestMap() {
		// Sends MAPNAME and handles the single reply through receiveMessage, whose MAP case stores
		// the name.
		sendMessage("MAPNAME");
		receiveMessage();
	}
	
	
	// Cierra la conexión con JGOMAS
	public void closeConnection() {
        // When the client ends the match, it stops the thread and data, sends QUIT and reads the
        // reply. When the server has already finished, endOfGame is set and only the socket is
        // closed. With no connection made there is nothing to close.
        if (infoThread == null) {
            return;
        }
        if (!endOfGame) {	// Por el cliente
		    // The worker and GameData are stopped before QUIT is sent, and the reply is read
		    // through receiveMessage before the socket closes.
		    infoThread.RequestStop();
            gameData.stop();
			sendMessage("QUIT");
			receiveMessage();
			endOfGame = true;
        } // Else: por parte del servidor
		clientSocket.Close();
	}

    #region UNITY
    
	//Mantiene las instancias creadas entre las diferentes escenas.
    void Awake () {
        // DontDestroyOnLoad keeps this object across scene loads, and runInBackground keeps
        // frames, and so Update, running when the window loses focus.
        DontDestroyOnLoad(gameObject);
		Application.runInBackground=true;
    }
    
    // Después de establecer la conexión, inicializamos las variables.
    private void after_connection() {
		// This runs synchronously inside the Connect button handler, so the frame waits on each
		// blocking read and on the spin waits below.
		Debug.Log("STARTING");
		
		if (!connectToJGOMAS()) {
			return;
		}
		connection_state = 1;
		// Two messages are read after the welcome, one at a time, and each goes through
		// receiveMessage's command switch.
		receiveMessage();

        initTime = System.DateTime.Now;

        receiveMessage(); // AGENTS INFO

        // Iniciamos el hilo para actuliazar las posiciones de los agentes
        infoThread = new InfoThread();
        // The worker gets this component and gameData before its thread starts.
        infoThread.clientRender = this;
        infoThread.gameData = this.gameData;

		infoManager = new Thread(new ThreadStart(infoThread.run));
		infoManager.Start();
		// Spins until the thread reports alive, then yields 1 ms before drawing.
		do {} while (!this.infoManager.IsAlive);
		Thread.Sleep(1);
		
		// Both drawing steps read gameData.MapName, which only a MAP message sets. init then
		// blocks until gameData.InfoUpdated is true.
		drawMapObstacles();
        drawMapBases();
		init();
	}

	//Prepara y configura las variables del juego.
	void Start () {
		// GameData receives this component both through its constructor and through Client.
		gameData = new GameData(this);
		gameData.Client = this;
		// Requires a camera tagged MainCamera and an object named CameraCenital. The top camera
		// starts disabled, with its listener off.
		this.principalCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();	
		this.principalCamera.GetComponent<AudioListener>().enabled= true;
		this.cenitalCamera = GameObject.Find("CameraCenital").GetComponent<Camera>();
		this.cenitalCamera.GetComponent<AudioListener>().enabled= false;
		cenitalCamera.enabled = false;
		this.activeCamera = this.principalCamera;
		
		//Clickar GUI
		clientR = GameObject.Find("ClientRender");
        // CControl is read from the object named ClientRender and supplies the action text for the
        // controlled agent.
        this.PRCControl = clientR.GetComponent<CControl>();
    }
	
	
	void Update () {
		// Escape closes the connection, which returns at once if none was opened, then quits.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			closeConnection();
			Application.Quit();
		}
		
		if (Input.GetKeyDown(KeyCode.Alpha1)) {
			animateWhenHit = !animateWhenHit;
		}
		
		if (Input.GetKeyDown(KeyCode.H)) {
			// H steps through 0, 1, 2 and back to 0.
			showHelpInfo++;
			if (showHelpInfo == 3) {
				showHelpInfo = 0;
			}
		}
		
		if (Input.GetKeyDown(KeyCode.E)) {
			soundEffects = !soundEffects;
		}
		
        if (Input.GetKeyDown(KeyCode.O)) {
            showclock = !showclock;
        }

		if (Input.GetKeyDown(KeyCode.F)) {
			Screen.fullScreen = !Screen.fullScreen;
		}

		//Cambio de visión a Princpal/Cenital
		if (Input.GetKeyDown(KeyCode.N)) {
			// N switches to the principal camera and plays reloadSound on it, whatever
			// soundEffects is set to.
			this.activeCamera.enabled = false;
			this.activeCamera.GetComponent<AudioListener>().enabled = false;
			this.activeCamera = this.principalCamera;
			this.activeCamera.enabled = true;
			this.activeCamera.GetComponent<AudioListener>().enabled = true;
			this.activeCamera.GetComponent<AudioSource>().PlayOneShot(this.reloadSound);
		}
		if (Input.GetKeyDown(KeyCode.T)) {
			this.activeCamera.enabled = false;
			this.activeCamera.GetComponent<AudioListener>().enabled = false;
			this.activeCamera = this.cenitalCamera;
			this.activeCamera.enabled = true;
			this.activeCamera.GetComponent<AudioListener>().enabled = true;
		}
		
		
		if (nameAgentInfo != null) {
            // B takes control of the selected agent by keeping a copy of its name, so a later
            // change of selection leaves the controlled agent unchanged.
            if (Input.GetKeyDown(KeyCode.B)) {
				nameAgentControlled = string.Copy(nameAgentInfo);
                Debug.Log("Post cambio");
            }
		}


        // GameData is updated every frame, including before any connection.
        gameData.updateAgents();
        gameData.updateObjects();

        nowTime= System.DateTime.Now;
        dTime= nowTime-initTime;
	}
	
	/// <summary>
	/// Finds the name whose model is obj, checking soldiers, then medics, then field ops. The first
	/// match is selected, and a miss clears the selection.
	/// </summary>
	private void ObjectClicked(GameObject obj) {
		if (SoldierAgents.ContainsValue(obj)) {
			foreach(KeyValuePair<string, GameObject> entry in SoldierAgents)
			{
				if(entry.Value == obj)
				{
					this.nameAgentInfo= entry.Key;
					return;
				}
			}
		}
		
		if (MedicAgents.ContainsValue(obj)) {
			foreach(KeyValuePair<string, GameObject> entry in MedicAgents)
			{
				if(entry.Value == obj)
			    {
					this.nameAgentInfo= entry.Key;
					return;
				}
			}
		}
		
		if (FieldOpsAgents.ContainsValue(obj)) {
			foreach(KeyValuePair<string, GameObject> entry in FieldOpsAgents)
			{
				if(entry.Value == obj)
				{
					this.nameAgentInfo= entry.Key;
					return;
				}
			}
		}
		this.nameAgentInfo = null;
	}
	
	
	/// <summary>
	/// Selects the agent and draws its name at the same spot as OnGUI's AGENT line; GUI.Label only
	/// draws when called during OnGUI.
	/// </summary>
	private void ShowObjectInfo(Agent agente) {
        nameAgentInfo = agente.Name;
        GUI.Label(new Rect(10, 10, 100, 20), agente.Name);
	}
	
	void OnGUI () {
		// The connect form shows only while disconnected, and an empty IP makes the button do
		// nothing.
		if (connection_state == 0) {
            GUILayout.Label("IP Remote: ");
			jgomasIP = GUILayout.TextField (jgomasIP, GUILayout.Width (120));
		    if (GUILayout.Button ("Connect")) {
			    Debug.Log("GUI button pressed..." + jgomasIP);
			    if (jgomasIP != string.Empty) {
					after_connection();
			    }
			}
		}
        
		// Información sobre el agente seleccionado
		if (nameAgentInfo != null) {
			// The selected name must be a key of gameData.Agents, or the indexer throws.
			Agent a = gameData.Agents[nameAgentInfo];
            string team = null;
            string type = string.Empty;
            // Any team other than ALLIED shows as AXIS, and an unknown type shows as an empty
            // string.
            if (a.Team == Agent.ALLIED) {
                team =  "ALLIED";
            } else {
                team = "AXIS";
            }
	        if (a.Type == Agent.MEDIC) {
                type = "MEDIC";
            } else if (a.Type == Agent.SOLDIER) {
                type =  "SOLDIER";
			} else if (a.Type == Agent.FIELDOPS) {
                type =  "FIELDOPS";
			}
			GUI.Label(new Rect(10, 10, 100, 20), "AGENT:" + a.Name + " " + type + " " + team, this.gStyle);
			GUI.Label(new Rect(10, 30, 100, 20), "HEALTH:" + a.Health, this.gStyle);
			GUI.Label(new Rect(10, 50, 100, 20), "AMMO:" + a.Ammo, this.gStyle);
			// Angle in radians from Mathf.Atan2(x, z): a heading of (1, 0, 0) gives about 1.5708,
			// and (0, 0, 1) gives 0.
			GUI.Label(new Rect(10, 70, 100, 20), "ANGLE:" + Mathf.Atan2 (a.Heading.x, a.Heading.z), this.gStyle);
			GUI.Label(new Rect(10, 90, 100, 20), "POS:" + a.Position.x + " " + a.Position.z, this.gStyle);
		}
		
		// Información sobre el agente controlado
		if (nameAgentControlled != null) {
			// An empty action from CControl is shown as " SELECTED" after the name.
			action_selected = PRCControl.ASelected;
			if (action_selected == string.Empty) {
				action_selected = " SELECTED";
			}
			GUI.Label(new Rect(Screen.width-250, 10, 100, 40), nameAgentControlled + action_selected, this.gStyle);
        }
		
		// Mostrar información de ayuda, en diferentes mensajes (si <h> se pulsa más de una vez, pasamos a la siguiente página)
		if (this.showHelpInfo == 1) {
			// Integer division places the page left of centre: a 1920×1080 screen gives posx 960 -
			// 640 = 320 and posy 540 - 270 = 270. Lines are 35 pixels apart.
			float posx = Screen.width/2 - Screen.width/3;
			float posy = Screen.height/2 - Screen.height/4;
			GUI.Label(new Rect(posx, posy, 200, 20), "H -> Display Help", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+35, 200, 20), "Hold Right Click -> Rotate Camera", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+70, 200, 20), "AWSD / Arrows -> Move Camera", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+105, 200, 20), "Click on Agent -> Show Agent's Status", this.gStyleHelp);
			if (animateWhenHit) {
				GUI.Label(new Rect(posx, posy+140, 200, 20), "Number 1 -> Activate/Desactivate Hit Animation (Currently ON)", this.gStyleHelp);
			} else {
				GUI.Label(new Rect(posx, posy+140, 200, 20), "Number 1 -> Activate/Desactivate Hit Animation (Currently OFF)", this.gStyleHelp);
			}
			if (soundEffects) {
				GUI.Label(new Rect(posx, posy+175, 200, 20), "E -> Activate/Desactivate Sound Effects (Currently ON)", this.gStyleHelp);
			} else {
				GUI.Label(new Rect(posx, posy+175, 200, 20), "E -> Activate/Desactivate Sound Effects (Currently OFF)", this.gStyleHelp);
			}
			GUI.Label(new Rect(posx, posy+210, 200, 20), "F -> Toggle Full Screen", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+245, 200, 20), "P -> Send a Message", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+280, 200, 20), "O -> Clock", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+315, 200, 20), "Escape -> Exit Application", this.gStyleHelp);
		}
		
		if (this.showHelpInfo == 2) {
			float posx = Screen.width/2 - Screen.width/3;
			float posy = Screen.height/2 - Screen.height/4;
			GUI.Label(new Rect(posx, posy, 200, 20), "B -> Control Selected Agent", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+35, 200, 20), "I -> Move Agent in the Same Direction", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+70, 200, 20), "J -> Move Agent to Left", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+105, 200, 20), "L -> Move Agent to Right ", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+140, 200, 20), "K -> Turn Agent 180º", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+175, 200, 20), "V -> Shot", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+210, 200, 20), "C -> Call For Medical", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+245, 200, 20), "X -> Call For Ammo", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+280, 200, 20), "Z -> Call For Backup", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+315, 200, 20), "T -> Toggle Upper Camera", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+350, 200, 20), "M -> Toggle First Person Camera", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+385, 200, 20), "N -> Toggle Third Person Camera", this.gStyleHelp);
			GUI.Label(new Rect(posx, posy+420, 200, 20), "G -> Show Controlled Agent Info", this.gStyleHelp);
		}

		// The winner banner shows once TeamWinner holds any non-empty text.
		if (eWinner != String.Empty) {
			GUI.Label(new Rect(200, 200, 100, 20), "GAME FINISHED. WINNER TEAM: " + eWinner, this.gStyle);
		}
		
		if (this.showclock){
			// Built from TimeSpan parts, so 3725 seconds gives 01:02:05. Hours wraps after a day
			// because Days is not shown.
			string text = string.Format("{0:D2}:{1:D2}:{2:D2}",
							dTime.Hours,
							dTime.Minutes,
							dTime.Seconds);
			GUI.Label(new Rect(Screen.width-100, Screen.height-40, 100, 20), text, this.gStyle);
		}
	}	
	
	
	void OnDestroy () {
		Debug.Log("Estoy en OnDestroy");
		// Only the worker is asked to stop; closing the socket is left to closeConnection.
		if (this.infoThread != null) {
			this.infoThread.RequestStop();
		}
	}
    #endregion
	
	
	// Pintamos las bases en el mapa
	private void drawMapBases() {
        string nomMapa=  gameData.MapName;
        // The map file lives under Application.dataPath/maps/ and needs at least four lines. Each
        // base line needs at least five space-separated tokens.
        string[] sMap = File.ReadAllLines(Application.dataPath + "/maps/" + nomMapa + ".txt");
		
		Vector3 secondBaseFrom = new Vector3();
    	Vector3 secondBaseTo = new Vector3();
		Vector3 firstBaseFrom = new Vector3();
		Vector3 firstBaseTo = new Vector3();
		
		String[] firstBase = sMap[2].Split(' ');

		String[] secondBase = sMap[3].Split(' ');

		secondBaseFrom.x = Convert.ToSingle(secondBase[1]);
		secondBaseFrom.z = Convert.ToSingle(secondBase[2]);
		secondBaseTo.x = Convert.ToSingle(secondBase[3]);
		secondBaseTo.z = Convert.ToSingle(secondBase[4]);

		firstBaseFrom.x = Convert.ToSingle(firstBase[1]);
		firstBaseFrom.z = Convert.ToSingle(firstBase[2]);
		firstBaseTo.x = Convert.ToSingle(firstBase[3]);
		firstBaseTo.z = Convert.ToSingle(firstBase[4]);
		
		UnityEngine.Debug.Log("Bases " + secondBaseFrom.x  + " " + secondBaseFrom.z + " " + secondBaseTo.x + " " + secondBaseTo.z);
		
		// Each base is a rectangle of map cells filled with flattened tree tiles. Row 2 of the map
		// file gives the first base and row 3 the second, as x1 z1 x2 z2 after a leading token;
		// the second is drawn first. The bounds are inclusive.
		for (int j= (int)secondBaseFrom.x; j<= (int)secondBaseTo.x; j++) {
			for (int i= (int)secondBaseFrom.z; i<= (int)secondBaseTo.z; i++) {
				// Cell (j, i) lands at (j, 0, 31 - i). A base from 2 3 to 4 5 lays 3 by 3 = 9
				// tiles, the first at (2, 0, 28). The int casts truncate fractional bounds.
				GameObject tile = Instantiate(tree, new Vector3 (j*1.0f, 0, -i*1.0f+31), Quaternion.identity);
                tile.transform.localScale = new Vector3(1.0f, 0.05f, 1.0f);
            }
        }
		for (int j= (int)firstBaseFrom.x; j<= (int)firstBaseTo.x; j++) {
			for (int i= (int)firstBaseFrom.z; i<= (int)firstBaseTo.z; i++) {
				GameObject tile = Instantiate(tree, new Vector3 (j*1.0f, 0, -i*1.0f+31), Quaternion.identity);
                tile.transform.localScale = new Vector3(1.0f, 0.05f, 1.0f);
            }
        }
    }
		
	// Obstáculos: árboles, paredes, etc.	
	private void drawMapObstacles() {
        String nomMapa = gameData.MapName;
		// The cost map is read as a fixed 32 by 32 grid, row i then column j.
		int dimension = 32;
		
		try {
        	string[] filas = File.ReadAllLines(Application.dataPath + "/maps/" + nomMapa + "_cost.txt");

			for (int j=0; j<dimension; j++) {
				for (int i=0; i<dimension; i++) {
					// Each '*' places a tree at (j, half its scale height, 31 - i), so row 0 ends
					// up at z 31 and row 31 at z 0.
					if (filas[i][j] == '*') {
						Instantiate(tree, new Vector3 (j*1.0f, tree.transform.localScale.y/2, -i*1.0f+31), transform.rotation);
					} 
				}
			}	
		} catch(Exception e) {
			// Any exception, such as a missing file or a row shorter than 32 characters, is logged
			// and ends the drawing; trees already placed stay.
			UnityEngine.Debug.Log ("(drawMapObstacles: " + e);
		}	
	  }


	// Obtenemos la información inicial del juego (todos los agentes)
	private void init() {
		// The dictionaries are replaced, so models from an earlier call are no longer tracked.
		this.SoldierAgents = new Dictionary<string, GameObject>();
		this.MedicAgents = new Dictionary<string, GameObject>();
		this.FieldOpsAgents = new Dictionary<string, GameObject>();
		this.PackModels = new Dictionary<int, GameObject>();
			
		// Spins on the main thread until gameData.InfoUpdated is true.
		do {} while(!gameData.InfoUpdated);
			
	    GameObject model = null;
			
		// Dynamic object 1 is taken as the flag and placed at converted coordinates; for example,
		// server (10, 0, 5) gives (9.4, 0, 26.4). Both the Unity and server positions are saved
		// for updateModel's reset checks.
		Vector3 flagPosition = gameData.DynObjects[1].Position;
        this.flagInstance = Instantiate(this.flagModel, new Vector3(flagPosition.x-0.6F, flagPosition.y , 31-flagPosition.z+0.4F), transform.rotation);
		gameData.initialFlagPosition = this.flagInstance.transform.position;
		gameData.initialFlagPositionJGOMAS = flagPosition;

        // One model is made per agent, chosen by type and then team. It starts at the raw server x
        // and z, with no offset or flip, on y 0. Unknown types get no model and are only logged.
        foreach(KeyValuePair<string, Agent> entry in gameData.Agents) {
			switch(entry.Value.Type) {		
				case(Agent.MEDIC):
					if (entry.Value.Team == Agent.ALLIED) {
						model = Instantiate(this.medicModelAllied, new Vector3(entry.Value.Position.x, 0, entry.Value.Position.z), transform.rotation);
						this.MedicAgents.Add(entry.Key, model);
					} else {
						model = Instantiate(this.medicModelAxis, new Vector3(entry.Value.Position.x, 0, entry.Value.Position.z), transform.rotation);
						this.MedicAgents.Add(entry.Key, model);
					}
					break;
				case(Agent.FIELDOPS):
					if (entry.Value.Team == Agent.ALLIED) {
						model = Instantiate(this.fieldOpsModelAllied, new Vector3(entry.Value.Position.x, 0, entry.Value.Position.z), transform.rotation);
						this.FieldOpsAgents.Add(entry.Key, model);
					} else {
						model = Instantiate(this.fieldOpsModelAxis, new Vector3(entry.Value.Position.x, 0, entry.Value.Position.z), transform.rotation);
						this.FieldOpsAgents.Add(entry.Key, model);
					}
					break;
				case(Agent.SOLDIER):
					if (entry.Value.Team == Agent.ALLIED) {
						model = Instantiate(this.soldierModelAllied, new Vector3(entry.Value.Position.x, 0, entry.Value.Position.z), transform.rotation);
						this.SoldierAgents.Add(entry.Key, model);
					} else {
						model = Instantiate(this.soldierModelAxis, new Vector3(entry.Value.Position.x, 0, entry.Value.Position.z), transform.rotation);
						this.SoldierAgents.Add(entry.Key, model);
					}
					break;
				default: 
					Debug.Log("TYPE NOT RECOGNIZED: " + entry.Value.Type);
					break;
			}
		} 
	}
		
	// Destruir modelo 3D del agente cuando muere.
	public void enterrar(string agentName, Vector3 agentPos, Vector3 flagPosition, bool hasFlag, GameObject model, int team, Vector3 heading) {
		// If the dead agent is the controlled one, the view returns to the principal camera.
		if (this.nameAgentControlled != null && this.nameAgentControlled == agentName) {
			this.activeCamera.enabled = false;
			this.activeCamera.GetComponent<AudioListener>().enabled = false;
			this.activeCamera = this.principalCamera;
			this.activeCamera.enabled = true;
			this.activeCamera.GetComponent<AudioListener>().enabled = true;
		}
		
		// Sound and death animation play only after more than 5 seconds of real time since
		// startup, but the model is destroyed after 1.1 s in every case.
		if (Time.realtimeSinceStartup > 5) {
			if (soundEffects) {
				this.activeCamera.GetComponent<AudioSource>().PlayOneShot(dyingSound);
			}
			model.GetComponent<Animation>().Play("soldierDieFront");
		}
		Destroy(model, 1.1F);

		// The grave goes at the converted position, keeping the prefab's height and rotation. Any
		// team other than AXIS gets the allied grave.
		if (team == Agent.AXIS) {
			Instantiate(this.graveAxisModel, new Vector3(agentPos.x-0.6F, this.graveAxisModel.transform.position.y, 31-agentPos.z+0.4F), this.graveAxisModel.transform.rotation);
		} else {
			Instantiate(this.graveAlliedModel, new Vector3(agentPos.x-0.6F, this.graveAlliedModel.transform.position.y, 31-agentPos.z+0.4F), this.graveAlliedModel.transform.rotation);
		}
	}

	// Actualización del modelo 3D del agente
	public void updateModel(Agent agent, GameObject model) {
		// Null models are skipped. Below, the position uses (x - 0.6, y, 31 - z + 0.4), and the
		// heading's z is negated to follow the flipped z axis.
		if (model == null) {
			return;
		}

		// Posición
		model.transform.position = new Vector3(agent.Position.x-0.6F, agent.Position.y, 31-agent.Position.z+0.4F);
		
		// Orientación
		model.transform.LookAt(model.transform.position+new Vector3(agent.Heading.x, agent.Heading.y, agent.Heading.z* -1));
		
		// Agente con la bandera
		if (gameData.initialFlagPositionJGOMAS == gameData.DynObjects[1].Position) {
			// The flag returns to its starting model position while the server reports it at its
			// starting spot.
			flagInstance.transform.position = gameData.initialFlagPosition;
		}
		// A carrier holds the flag 0.2 units behind it, since forward is a unit vector divided by
		// 5.
		if (agent.IsObjectiveCarried) {
			flagInstance.transform.position = model.transform.position-model.transform.forward/5;
		}

		// The start check is repeated in converted coordinates after the carrier step, with exact
		// float equality. A flag reported at its start spot is put back even if an agent carries
		// it.
		Vector3 flagPosition = gameData.DynObjects[1].Position;
		if (flagPosition.x - 0.6F == gameData.initialFlagPosition.x && flagPosition.y == gameData.initialFlagPosition.y && 31-flagPosition.z+0.4F == gameData.initialFlagPosition.z) {
        	flagInstance.transform.position = gameData.initialFlagPosition;
		}
		
		// Barra de salud
		Transform barra = model.transform.Find("HealthBar").Find("HealthBarForeground");
		Transform barraFondo = model.transform.Find("HealthBar").Find("HealthBarBackground");
		// Bar width is the value over 100 times the background width, so Health 40 with a
		// background of 2 gives 0.8. Values over 100 make the bar wider than its background.
		barra.localScale = new Vector3((((float) agent.Health)/100)*barraFondo.localScale.x, barra.localScale.y, barra.localScale.z);

		// Barra de munición
		Transform ammoBar = model.transform.Find("AmmoBar").Find("AmmoBarForeground");
		Transform ammoBarBackground = model.transform.Find("AmmoBar").Find("AmmoBarBackground");
		// Ammo uses the same scale over 100.
		ammoBar.localScale = new Vector3((((float) agent.Ammo)/100)*ammoBarBackground.localScale.x, ammoBar.localScale.y, ammoBar.localScale.z);
		
		// Animación de daño.
		if (animateWhenHit && agent.Health < agent.HealthPrev) {
			model.GetComponent<Animation>().Play("soldierHitFront");
			// HealthPrev is lowered only here, so each drop is animated once, and nothing is
			// recorded while animateWhenHit is off.
			agent.HealthPrev = agent.Health;
		}
		
		// Walking restarts whenever the agent is alive and no hit, death or walk clip is playing.
		if (!(model.GetComponent<Animation>().IsPlaying("soldierHitFront")) 
		    && !(model.GetComponent<Animation>().IsPlaying("soldierDieFront")) 
		    && !agent.isDead() && !(model.GetComponent<Animation>().IsPlaying("soldierWalk"))) {
			model.GetComponent<Animation>().Play("soldierWalk");
		}

		// Sound is chosen from the ammo change: a drop plays the shot sound and a rise plays the
		// reload sound. AmmoPrev then takes Ammo, so each change sounds once.
		if (soundEffects && agent.Ammo < agent.AmmoPrev && activeCamera) {
			activeCamera.GetComponent<AudioSource>().PlayOneShot(shootingSound);
		}
		if (soundEffects && agent.Ammo > agent.AmmoPrev && activeCamera) {
			activeCamera.GetComponent<AudioSource>().PlayOneShot(reloadSound);
		}
		agent.AmmoPrev = agent.Ammo;
	}


	// Creamos los objetos en su posición correspondiente
	public void createObjectInstance(int id, int type, Vector3 position) {
		// Types other than the two packs get no model but are still marked as rendered. A
		// repeated id throws in Add.
		switch (type) {
			// Packs stand on the ground at half their prefab's height, at converted coordinates.
			case DynObject.AMMO_PACK:
				this.packModels.Add(id, Instantiate(this.ammoPackModel, new Vector3(position.x-0.6F, this.ammoPackModel.transform.localScale.y/2, 31-position.z+0.4F), this.ammoPackModel.transform.rotation));
				break;
			case DynObject.MEDIC_PACK:
				this.packModels.Add(id, Instantiate(this.medicPackModel, new Vector3(position.x-0.6F, this.medicPackModel.transform.localScale.y/2, 31-position.z+0.4F), this.medicPackModel.transform.rotation));
				break;
		}
		gameData.PendingToRender[id] = false;
	}
	
	// Destruimos el objeto 3D
	public void destroyPackModel(int dynObjectKey) {
		// The id must be in packModels, or the indexer throws before anything changes. The model
		// is removed from packModels and destroyed, then its dynamic object is removed from
		// gameData.
		GameObject modelToDelete = this.packModels[dynObjectKey];
		
		this.packModels.Remove(dynObjectKey);
		Destroy(modelToDelete);
		gameData.DynObjects.Remove(dynObjectKey);
	}
}
