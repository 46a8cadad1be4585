/*
 * Turns off the assigned camera and its audio listener once, when the component starts.
 */
using UnityEngine;

public class DisableMyCamera : MonoBehaviour
{
	public Camera MyCamera;
	public GameObject TheFather;
	
	void Start()
	{
		MyCamera.enabled = false;
		MyCamera.GetComponent<AudioListener>().enabled = false;
	}
	
	void Update ()
	{

	}
}
