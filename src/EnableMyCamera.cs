using UnityEngine;
using System.Collections.Generic;

public class EnableMyCamera : MonoBehaviour
{
	public Camera MyCamera; ///< Cámara asignada a este personaje.
	public GameObject TheFather; ///< GameObject al que va asignado este fichero.
	public string MyType; ///< Tipo del agente asignado a esta cámara.
	
	private string my_name = string.Empty; ///< Nombre asignado al agente asignado a esta cámara.
	private GameObject clientR; ///< GameObject ClientRender.
	private ClientRender scriptCR; ///< Script de la clase ClientRender.
	private string agent_name; ///< Agente actualmente activo en ClientRender.

	private Dictionary<string, GameObject> MyAgents; 
	private Camera ACamera;


	/// \brief Metodo que localiza los GameObjects necesarios.
	///
	/// \details Método que localiza los GameObjects necesarios 
	/// para su uso posterior, como el GameObject 
	/// ClientRender. Tambien se recupera el nombre de este agente.
	/// Variables que se requieren: 
	/// clienteR, scriptCR, MyAgents, my_name.
	void Start()
	{
		// Requires a GameObject named exactly "ClientRender" in the scene; otherwise the next line
		// throws.
		clientR = GameObject.Find("ClientRender");
		scriptCR = clientR.GetComponent<ClientRender>();

		// An unknown MyType leaves MyAgents null and the foreach below throws.
		switch (MyType) {
		case "fieldops":
			MyAgents = scriptCR.FieldOpsAgents;
			break;
		case "medic":
			MyAgents = scriptCR.MedicAgents;
			break;
		case "soldier":
			MyAgents = scriptCR.SoldierAgents;
			break;
		default:
			Debug.Log ("Tipo incorrecto");
			break;
		}

			
		// The agent name is the dictionary key whose value is this GameObject; with no match
		// my_name stays empty and this camera never activates.
		foreach (KeyValuePair<string, GameObject> pair in MyAgents)
		{
			if (pair.Value == TheFather)
			{
				my_name = pair.Key;
			}
		}
	}

	/// \brief Método que desactiva la cámara de la que este activa 
	/// y activa esta cámara.
	///
	/// \details Al pulsar la tecla M, si el agente seleccionado en
	/// ClientRender es este, se desactiva la cámara activa y se
	/// activa la de este agente.
	/// Variables que se requieren: 
	/// MyCamera,  ClientRender.ActiveCamera, el compojente
	/// AudioListener de ClienteRender.ActiveCamera, TheFather,
	/// GetComponent<AudioListener>(), my_name.
	void Update()
	{
		// Switching only happens on M after ClientRender has recorded a clicked agent in
		// NameControlled.
		if (Input.GetKeyDown (KeyCode.M)) {
			// Solo ocurre el cambio de cámara cuando se detecta que ha sido
			// algún agente quien nos ha enviado la información.
			agent_name = scriptCR.NameControlled;

			if (agent_name != null) {
				if (agent_name == my_name) {
					Debug.Log ("Es " + agent_name + " y  " + my_name);
					// The previous camera and its listener are turned off before this one is
					// enabled, keeping exactly one active listener.
					scriptCR.ActiveCamera.enabled = false;
					scriptCR.ActiveCamera.GetComponent<AudioListener> ().enabled = false;
					scriptCR.ActiveCamera = MyCamera;
					scriptCR.ActiveCamera.enabled = true;
					scriptCR.ActiveCamera.GetComponent<AudioListener> ().enabled = true;
				}
			}
		}
	}
}
