/*
 * Each frame, turns the object at most 100 degrees toward the main camera's rotation, if a main
 * camera exists.
 */
using UnityEngine;

public class FacingCamera : MonoBehaviour
{
	
	void Update ()
	{
		if(Camera.main)
		{
			transform.rotation = 
				Quaternion.RotateTowards(transform.rotation, 
				                         Camera.main.transform.rotation, 100f); 
		}
	}
}
