// Stand-in for Unity 2D Toolkit (tk2d): tk2dCamera, on the same object as the Camera.
// The Camera stand-in maps screen to world directly, so there is no matrix to rebuild.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public void UpdateCameraMatrix()
	{
	}

	// The world area the camera sees.
	public Rect ScreenExtents
	{
		get
		{
			Camera cam = GetComponent<Camera>();
			Vector3 min = cam.ScreenToWorldPoint(new Vector3(0f, 0f, 0f));
			Vector3 max = cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0f));
			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}
	}
}
