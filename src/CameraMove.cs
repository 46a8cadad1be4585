/*
 * Moves the main camera each frame from the keyboard axes, scaled by movementSpeed and frame time,
 * and turns it with the mouse while the right button is held.
 */
using UnityEngine;

public class CameraMove : MonoBehaviour
{
	private float HValue;
	private float VValue;
	private float XMouse;
	private float YMouse;
    public float movementSpeed = 6f;
    public float aimSpeed = 3f;
    #region Unity_Methods
    void Update()
    {
        if (Camera.main)
        {
            HValue = Input.GetAxis("Horizontal") * movementSpeed * Time.deltaTime;
            VValue = Input.GetAxis("Vertical") * movementSpeed * Time.deltaTime;
	    	// Translate defaults to the camera's local space, so forward input moves along the way
	    	// the camera faces.
	    	Camera.main.transform.Translate(new Vector3(HValue, 0, VValue));
            if (Input.GetMouseButton(1))
            {
                XMouse = Input.GetAxis("Mouse X") * aimSpeed;
                YMouse = Input.GetAxis("Mouse Y") * aimSpeed;

                // Yaw turns around world up and pitch around the camera's own x axis, which keeps
                // the horizon level. Y is negated so that moving the mouse up tilts the view up.
                Camera.main.transform.Rotate(0.0f, XMouse, 0.0f, Space.World);
                Camera.main.transform.Rotate(-YMouse, 0.0f, 0.0f, Space.Self);
            }
        }
    }
    #endregion Unity_Methods
}
