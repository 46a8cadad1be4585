using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// \file GameData.cs
/// \brief Clase que permite el almacenamiento y actualizacion de datos
/// correspondientes al juego, para su uso desde el programa cliente.

public class GameData
{
	private ClientRender clientRender; ///< ClientRender.
	private bool infoUpdated;	///< Confirmación de datos actualizados.

	private string mapName;
	public Vector3 initialFlagPosition;
	public Vector3 initialFlagPositionJGOMAS;

	/// \brief Constructor de la clase. 
	///
	/// \details Constructor de la clase que inicializa el 
	/// *clientRender* con el parámetro de entrada cr que es el
	/// *ClientRender* y crea las colecciones vacías.
	public GameData(ClientRender cr)
	{
		clientRender = cr;

		// Every collection is created empty here because updateInfo and the update methods index
		// them without null checks.
		Agents = new Dictionary<string, Agent>();
		DynObjects = new Dictionary<int, DynObject>();
		StillInGame = new Dictionary<int, bool>();
		PendingToRender = new Dictionary<int, bool>();
	}
	
	/// \brief Métodos set/get del parámetro clientRender.
	public ClientRender Client
	{
		get {
			// Accessors lock the same instance as updateInfo, which runs on the network thread,
			// while Unity reads from the main thread.
			lock (this) {
				return clientRender;
			}
		}
		set {
			lock (this) {
				clientRender = value;
			}
		}
	}

	/// \brief Métodos set/get del parámetro infoUpdated.
	public bool InfoUpdated
	{
		get {
			lock (this) {
				return infoUpdated;
			}
		}
		set {
			lock (this) {
				infoUpdated = value;
			}
		}
	}

	/// \brief Métodos set/get del parámetro MapName.
	/// \details Método set/get que devuelve el mapa del nivel actual.
	public string MapName
	{
		get {
			lock (this) {
				return mapName;
			}
		}
		set {
			lock (this) {
				mapName = value;
			}
		}
	}
		
	private int nObjects;		///< Número de objetos en el nivel.
	
	/// \brief Métodos set/get del parámetro nObjects.
	/// \details Método set/get que devuelve el número al actual de objetos
	public int NumObjects
	{
		get {
			lock (this) {
				return nObjects;
			}
		}
		set {
			lock (this) {
				nObjects = value;
			}
		}
	}
	
	private int nAgents;		///< Número de agentes en el nivel.
	private Dictionary<string, Agent> agents; ///< Colección de agentes
	
	/// \brief Métodos set/get del parámetro nAgents.
	/// \details Método set/get que devuelve el número actual de agentes
	public int NumAgents
	{
		get {
			lock (this) {
				return nAgents;
			}
		}
		set {
			lock (this) {
				nAgents = value;
			}
		}
	}
	
	/// \brief Métodos set/get del parámetro Agents.
	/// \details Método set/get que devuelve la lista 
	/// completa de agentes.
	public Dictionary<string, Agent> Agents
	{
		get {
			lock (this) {
				return agents;
			}
		}
		set {
			lock (this) {
				agents = value;
			}
		}
	}

	/// \brief Métodos set/get del parámetro DynObjects.
	public Dictionary<int, DynObject> DynObjects
	{
		get {
			lock (this) {
				return dynObjects;
			}
		}
		set {
			lock (this) {
				dynObjects = value;
			}
		}
	}
	
	private Dictionary<int, DynObject> dynObjects; ///< Colección de objetos dinámicos
	
	/// \brief Método set/get del parámetro StillInGame.
	/// \details Método set/get que devuelve el atributo *StillInGame* y que
	/// almacena un registro para conocer que objetos siguen en el juego
	public Dictionary<int, bool> StillInGame
	{
		get {
			lock (this) {
				return stillInGame;
			}
		}
		set {
			lock (this) {
				stillInGame = value;
			}
		}
	}
		
	private Dictionary<int, bool> stillInGame; ///< Colección que contiene los objetos que siguen en el juego
	private Dictionary<int, bool> pendingToRender; ///< Colección que contiene los objetos pendientes de renderizar
	
	/// \brief Métodos set/get del parámetro PendingToRender.
	public Dictionary<int, bool> PendingToRender
	{
		get {
			lock (this) {
				return pendingToRender;
			}
		}
		set {
			lock (this) {
				pendingToRender = value;
			}
		}
	}

	/// \brief Método necesario para inicializar el atributo StillInGame que contiene
	/// los objetos que siguen en el juego.
	///
	/// \details Cuando se recibe cada nuevo mensaje del servidor, se marcan todos
	/// los objetos como que ya no siguen en el juego.
	public void initializeStillInGame()
	{
		lock (this) {

			// Each message first marks every known object as gone; only objects present again in
			// the message are set back to true, so missing ones get destroyed in updateObjects.
			foreach (KeyValuePair<int, DynObject> kvp in this.DynObjects) {
				StillInGame [kvp.Key] = false;
			}
		}
	}

	/// \brief Método necesario para actualizar la información de los agentes en la escena.
	///
	/// \details Actualizamos los parámetros de los agentes como la velocidad, 
	/// posición, etc.
	public void updateAgents()
	{
		lock (this) {
			foreach (KeyValuePair<string,Agent> kvp in this.Agents)
			{
				string name = kvp.Value.Name;
				int type = kvp.Value.Type;

				// Each type indexes its own dictionary; the name must already exist there or the
				// indexer throws.
				switch (type)
				{
				case Agent.SOLDIER:
					if (kvp.Value.isDead ()) {
						// hasStone makes the burial happen once per agent instead of every frame
						// while it stays dead.
						if (!kvp.Value.hasStone) {
							clientRender.enterrar (kvp.Value.Name, kvp.Value.Position, initialFlagPosition, kvp.Value.IsObjectiveCarried, clientRender.SoldierAgents [name], kvp.Value.Team, kvp.Value.Heading);
							kvp.Value.hasStone = true;
						}
					} else {
						clientRender.updateModel (kvp.Value, clientRender.SoldierAgents [name]);
					}
					break;
				case Agent.FIELDOPS:
					if (kvp.Value.isDead ()) {
						if (!kvp.Value.hasStone) {
							clientRender.enterrar (kvp.Value.Name, kvp.Value.Position, initialFlagPosition, kvp.Value.IsObjectiveCarried, clientRender.FieldOpsAgents [name], kvp.Value.Team, kvp.Value.Heading);
							kvp.Value.hasStone = true;
						}
					} else {
						clientRender.updateModel (kvp.Value, clientRender.FieldOpsAgents [name]);
					}
					break;
				case Agent.MEDIC:
					if (kvp.Value.isDead ()) {
						if (!kvp.Value.hasStone) {
							clientRender.enterrar (kvp.Value.Name, kvp.Value.Position, initialFlagPosition, kvp.Value.IsObjectiveCarried, clientRender.MedicAgents [name], kvp.Value.Team, kvp.Value.Heading);
							kvp.Value.hasStone = true;
						}
					} else {
						clientRender.updateModel (kvp.Value, clientRender.MedicAgents [name]);
					}
					break;
				default:
					Debug.Log ("Non-recognized type: " + type);
					break;
				}
			}
		}

	}
	
	/// \brief Método necesario para actualizar la información de los objetos dinámicos en la escena.
	///
	/// \details Crea las instancias de los objetos pendientes de renderizar y
	/// destruye los modelos de los objetos que ya no siguen en el juego.
	public void updateObjects()
	{
		lock (this) {

			List<int> keysToDestroy = new List<int>();			

			foreach (KeyValuePair<int, DynObject> kvp in this.DynObjects) {
			
				// Id 1 is excluded from both spawning and removal. PendingToRender is never reset
				// here, so it stays true once set.
				if (PendingToRender [kvp.Key] && kvp.Key != 1) {
					clientRender.createObjectInstance (kvp.Value.Id, kvp.Value.Type, kvp.Value.Position);
				}

				// Removals are collected first because destroying while iterating DynObjects could
				// change the collection being enumerated.
				if (!StillInGame [kvp.Key] && kvp.Key != 1) {
					keysToDestroy.Add (kvp.Key);
				}
			}
			for (int i = 0; i < keysToDestroy.Count; i++) {
				clientRender.destroyPackModel (keysToDestroy[i]);
			}
		}
	}
	
	/// \brief Método que actualiza los datos almacenados.
	///
	/// \details Este método actualiza los datos almacenados en los objetos
	/// de tipo DynObjects y Agents, a partir de información recibida
	/// por parte del Servidor.
	///	
	///	\param message Mensaje recibido con toda la información del juego
	public void updateInfo(string[] message) {
		lock (this) {
			// Message layout: [0] header, [1] agent count, 15 fields per agent from [2], then the
			// object count, then 5 fields per object.
			if (message.Length < 3) {
				return;
			}
			int agentCount = Convert.ToInt32 (message [1]);
			// Rejects counts the array cannot hold. For example, a length of 33 gives (33 - 3) /
			// 15 = 2, so at most 2 agents are accepted.
			if (agentCount < 0 || agentCount > (message.Length - 3) / 15) {
				return;
			}
			NumAgents = agentCount;
			// With 2 agents, the object count is at index 2 * 15 + 2 = 32 and the first object
			// starts at 33.
			NumObjects = Convert.ToInt32 (message [NumAgents * 15 + 2]);
			for (int i = 2; i < (NumAgents * 15) + 2; i += 15) {
				string agentKey = message [i];
				if (!Agents.ContainsKey (agentKey)) {
					Agent newAgent = new Agent ();
					newAgent.Name = agentKey;
					newAgent.Type = Convert.ToInt32 (message [i + 1]);
					newAgent.Team = Convert.ToInt32 (message [i + 2]);
					newAgent.Health = Convert.ToInt32 (message [i + 3]);
					newAgent.Ammo = Convert.ToInt32 (message [i + 4]);
					newAgent.IsObjectiveCarried = message [i + 5] == "1";
					// Server coordinates are divided by 8 to get scene units, so 80 becomes 10.
					newAgent.Position.x = float.Parse (message [i + 6], CultureInfo.InvariantCulture)/8f;
					newAgent.Position.y = float.Parse (message [i + 7], CultureInfo.InvariantCulture)/8f;
					newAgent.Position.z = float.Parse (message [i + 8], CultureInfo.InvariantCulture)/8f;
					// A "NaN" velocity from the server is stored as 0 so movement never becomes
					// NaN.
					if (message [i + 9] == "NaN") {
						newAgent.Velocity.x = 0.0f;
					} else {
						newAgent.Velocity.x = float.Parse (message [i + 9], CultureInfo.InvariantCulture)/8f;
					}
					if (message [i + 10] == "NaN") {
						newAgent.Velocity.y = 0.0f;
					} else {
						newAgent.Velocity.y = float.Parse (message [i + 10], CultureInfo.InvariantCulture)/8f;
					}
					if (message [i + 11] == "NaN") {
						newAgent.Velocity.z = 0.0f;
					} else {
						newAgent.Velocity.z = float.Parse (message [i + 11], CultureInfo.InvariantCulture)/8f;
					}

					newAgent.Heading.x = float.Parse (message [i + 12], CultureInfo.InvariantCulture)/8f;
					newAgent.Heading.y = float.Parse (message [i + 13], CultureInfo.InvariantCulture)/8f;
					newAgent.Heading.z = float.Parse (message [i + 14], CultureInfo.InvariantCulture)/8f;
					Agents.Add (newAgent.Name, newAgent);
				} else {
					// Previous health and ammo are saved before overwriting, so a change between
					// messages can be detected.
					Agents [agentKey].HealthPrev = Agents [agentKey].Health;
					Agents [agentKey].AmmoPrev = Agents [agentKey].Ammo;
						
					Agents [agentKey].Type = Convert.ToInt32 (message [i + 1]);
					Agents [agentKey].Team = Convert.ToInt32 (message [i + 2]);
					Agents [agentKey].Health = Convert.ToInt32 (message [i + 3]);
					Agents [agentKey].Ammo = Convert.ToInt32 (message [i + 4]);
					Agents [agentKey].IsObjectiveCarried = message [i + 5] == "1";
					Agents [agentKey].Position.x = float.Parse (message [i + 6], CultureInfo.InvariantCulture)/8f;
					Agents [agentKey].Position.y = float.Parse (message [i + 7], CultureInfo.InvariantCulture)/8f;
					Agents [agentKey].Position.z = float.Parse (message [i + 8], CultureInfo.InvariantCulture)/8f;
					if (message [i + 9] == "NaN") {
						Agents [agentKey].Velocity.x = 0.0f;
					}else {
						Agents [agentKey].Velocity.x = float.Parse (message [i + 9], CultureInfo.InvariantCulture) / 8f;
					}
					if (message [i + 10] == "NaN") {
						Agents [agentKey].Velocity.y = 0.0f;
					} else {
						Agents [agentKey].Velocity.y = float.Parse (message [i + 10], CultureInfo.InvariantCulture) / 8f;
					}
					if (message [i + 11] == "NaN") {
						Agents [agentKey].Velocity.z = 0.0f;
					}else {
						Agents [agentKey].Velocity.z = float.Parse (message [i + 11], CultureInfo.InvariantCulture) / 8f;
					}
					

					Agents[agentKey].Heading.x = float.Parse (message [i + 12], CultureInfo.InvariantCulture)/8f;
					Agents[agentKey].Heading.y = float.Parse (message [i + 13], CultureInfo.InvariantCulture)/8f;
					Agents[agentKey].Heading.z = float.Parse (message [i + 14], CultureInfo.InvariantCulture)/8f;
				}
			}
			initializeStillInGame ();
			// The j + 4 bound skips a trailing incomplete object instead of reading past the
			// array.
			for (int j = (NumAgents * 15) + 3; j < message.Length - 1 && j + 4 < message.Length; j += 5) {
				DynObject objeto = new DynObject ();
				objeto.Id = Convert.ToInt32 (message [j]);
				objeto.Type = Convert.ToInt32 (message [j + 1]);
				objeto.Position.x = float.Parse (message [j + 2], CultureInfo.InvariantCulture)/8f;
				objeto.Position.y = float.Parse (message [j + 3], CultureInfo.InvariantCulture)/8f;
				objeto.Position.z = float.Parse (message [j + 4], CultureInfo.InvariantCulture)/8f;
				// A new id is registered as present and pending to render; a known id is only
				// marked present again below.
				if (!StillInGame.ContainsKey (objeto.Id)) {
					StillInGame.Add (objeto.Id, true);
					PendingToRender.Add (objeto.Id, true);
				}

				if (DynObjects.ContainsKey (objeto.Id)) {
					DynObjects [objeto.Id] = objeto;
					StillInGame [objeto.Id] = true;
				} else {
					DynObjects.Add (objeto.Id, objeto);
				}
				// Only set when at least one object was parsed, so a message with agents but no
				// objects leaves infoUpdated unchanged.
				infoUpdated = true;
			}
		}
	}
	
	/// \brief Método que detecta si la bandera es llevada o no.
	///
	/// \details Cuando la bandera es llevada por un agente, la posición de la bandera no
	/// la recibiremos en los mensajes sino la de sus agentes. Por ello en esta función
	/// se detecta si la bandera es llevada para que podamos renderizar o no la bandera.

	public bool isFlagCarried() {
		lock (this) {
			bool flag = false;
			foreach (KeyValuePair<string, Agent> entry in this.Agents)
			{
				// True if any agent carries the objective, so the flag model can be hidden while
				// its position arrives through the carrier.
				if (entry.Value.IsObjectiveCarried) {
					flag = true;
				}
			}
			return flag;
		}

	}

	/// \brief Detiene el modelo.
	/// \details Pone la velocidad de los modelos a 0.
	public void stop() {
		lock (this) {
			foreach (KeyValuePair<string, Agent> entry in this.Agents) {
				entry.Value.Velocity = Vector3.zero;
			}
		}
	}
}
