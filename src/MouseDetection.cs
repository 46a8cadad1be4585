using UnityEngine;

/////////////////////////////////////////////////////
/// \file MouseDetection.cs
/// \brief Clase que proporciona un método de detección
/// del click en un agente
/////////////////////////////////////////////////////

public class MouseDetection : MonoBehaviour
{
	/// \brief Método detección del clik sobre el agente
	///
	/// \details En esta función se obtiene el GameObject
	/// clienteRender y se le llama a ObjectClicked con el agente
	/// con el cuál el ratón ha sido clikado (Update en EnableMyCamera).
	void OnMouseDown()
	{
		// The click is routed to ClientRender's ObjectClicked with the clicked GameObject;
		// EnableMyCamera later reads the resulting NameControlled.
		GameObject clientR = GameObject.Find ("ClientRender");
		// SendMessage requires a receiver for ObjectClicked on that object, or Unity reports an
		// error.
		clientR.SendMessage("ObjectClicked", this.gameObject);
	}
}
