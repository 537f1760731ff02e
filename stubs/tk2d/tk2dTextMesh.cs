// Stand-in for Unity 2D Toolkit (tk2d): tk2dTextMesh, a text label.
// A plain holder of the text and colours the game sets; nothing is drawn.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	public string text = string.Empty;
	public Color color = Color.white;
	// The lower colour of the gradient.
	public Color color2 = Color.white;

	// Builds the mesh from the text at once; there is no mesh here, the text is already held.
	public void Commit()
	{
	}
}
