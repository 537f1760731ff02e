using UnityEngine;
using Xunit;

// The map's pan and zoom through a phone's touches: PanZoom moves and scales the map camera and keeps
// its view inside the map's 40x24 background; the battle's camera stays where the board is drawn.
public class PanZoomTests : SceneTest
{
	[Fact]
	public void TouchesPanAndZoomTheMapCameraInsideTheMap()
	{
		Engine.RunSeconds(3);
		Transform map = GameObject.Find("tk2dMapCamera").transform;
		// The map opens at the player's furthest node, a new player's first.
		float start = GameObject.Find("ScreenMap/Nodes/Node_0").transform.position.x;
		Assert.Equal(start, map.position.x, 2);

		// 120 px left: panning starts past `dist`, five steps of 20 px, then the release's fling.
		Program.Drag(900, 360, 780, 360);
		Engine.RunSeconds(2);
		Assert.Equal(start + 4.141f, map.position.x, 2);

		// Past the left and bottom edges: the view stops at the background's edge.
		Program.Drag(100, 360, 1200, 360);
		Program.Drag(640, 100, 640, 700);
		Engine.RunSeconds(2);
		Assert.Equal(-11.111f, map.position.x, 2);
		Assert.Equal(-7f, map.position.y, 2);

		// Fingers 400 px apart pinched to 200: half the scale; far in, the lower zoom bound.
		Program.Pinch(640, 360, 400, 200);
		Assert.Equal(0.5f, map.localScale.x, 3);
		Program.Pinch(640, 360, 800, 50);
		Assert.Equal(0.418f, map.localScale.x, 3);
		Assert.Equal(new Vector3(0f, 0f, -50f), Camera.main.transform.position);
	}
}
