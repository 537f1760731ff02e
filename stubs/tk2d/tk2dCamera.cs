// Stand-in for Unity 2D Toolkit (tk2d): tk2dCamera, on the same object as the Camera.
// The Camera stand-in maps screen to world directly, so there is no matrix to rebuild.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public void UpdateCameraMatrix()
	{
	}

	// The area the camera sees, relative to the camera (its position left out), as 2D Toolkit gives it.
	public Rect ScreenExtents
	{
		get
		{
			Camera cam = GetComponent<Camera>();
			Vector3 min = cam.ScreenToWorldPoint(new Vector3(0f, 0f, 0f)) - transform.position;
			Vector3 max = cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0f)) - transform.position;
			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}
	}
}
