using UnityEngine;
using System.Collections.Generic;

public static class CoordinateConverter
{
	/// <summary>
	/// The plane that grid-objects lie on in Unity.
	/// </summary>
	public static readonly Plane GroundPlane = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
	
	/// <summary>
	/// The current size of the grid, in Unity units.
	/// </summary>
	public static float TileSize = 0.15f;
	
	/// <summary>
	/// Returns the 3D coordinates of 2D coordinates on the screen.
	/// The Y coordinate of the 3D coordinates is always 0.
	/// </summary>
	/// <param name="cameraRef">Reference to the Unity-camera used to display this game object in use.</param>
	/// <param name="fromScreen">The 2D coordinates on the screen.</param>
	public static Vector3 ScreenToGround(Camera cameraRef, Vector3 fromScreen)
	{
		Ray ray = cameraRef.ScreenPointToRay(fromScreen);
		
		float distance = 0f;
		// The Raycast result is ignored. If the ray is parallel to the ground, distance stays 0
		// and the ray origin is returned.
		GroundPlane.Raycast(ray, out distance);
		
		return ray.GetPoint(distance);
	}
	
	/// <summary>
	/// Returns the 2D grid coordinates (as integers) of 2D screen coordinates.
	/// The returned integers refer to the grid coordinates of the tile that the mouse is on.
	/// </summary>
	/// <param name="cameraRef">Reference to the Unity-camera used to display this game object in use.</param>
	/// <param name="fromScreen">The 2D coordinates on the screen.</param>
	public static Vector2 ScreenToTilePlane(Camera cameraRef, Vector3 fromScreen)
	{
		return WorldToTile(ScreenToGround(cameraRef, fromScreen));
	}
	
	/// <summary>
	/// Returns the 2D grid coordinates (as floats) of 2D screen coordinates.
	/// </summary>
	/// <param name="cameraRef">Reference to the Unity-camera used to display this game object in use.</param>
	/// <param name="fromScreen">The 2D coordinates on the screen.</param>
	public static Vector2 ScreenToTileIndex(Camera cameraRef, Vector3 fromScreen)
	{
		return WorldToTileFloat(ScreenToGround(cameraRef, fromScreen));
	}
	
	public static Rect ViewBounds(Camera cameraRef)
	{
		// In Unity, screen y 0 is the bottom edge. These samples are edge midpoints, so under
		// perspective they can miss the corners that ViewportBounds covers.
		Vector3 top = ScreenToTilePlane(cameraRef, new Vector2(Screen.width / 2, 0));
		Vector3 bottom = ScreenToTilePlane(cameraRef, new Vector2(Screen.width / 2, Screen.height));
		
		Vector3 left = ScreenToTilePlane(cameraRef, new Vector2(0, Screen.height / 2));
		Vector3 right = ScreenToTilePlane(cameraRef, new Vector2(Screen.width, Screen.height / 2));
		
		// Min and Abs keep width and height non-negative whichever way the camera faces.
		return new Rect(System.Math.Min(left.x, right.x),
		                System.Math.Min(top.y, bottom.y),
		                System.Math.Abs(right.x - left.x),
		                System.Math.Abs(top.y - bottom.y));
	}
	
	public static Rect ViewportBounds(Camera cameraRef)
	{
		float xmin, xmax, ymin, ymax;
		
		// All four screen corners are sampled, so the rect encloses the whole visible ground
		// footprint.
		Vector3 a = ScreenToTilePlane(cameraRef, new Vector2(0,0));
		Vector3 b = ScreenToTilePlane(cameraRef, new Vector2(Screen.width, 0));
		Vector3 c = ScreenToTilePlane(cameraRef, new Vector2(Screen.width, Screen.height));
		Vector3 d = ScreenToTilePlane(cameraRef, new Vector2(0, Screen.height));
		
		xmin = System.Math.Min(System.Math.Min(a.x, b.x),
			System.Math.Min(d.x, c.x));
		
		ymin = System.Math.Min(System.Math.Min(a.y, b.y),
			System.Math.Min(d.y, c.y));
		
		xmax = System.Math.Max(System.Math.Max(a.x, b.x),
			System.Math.Max(d.x, c.x));
		
		ymax = System.Math.Max(System.Math.Max(a.y, b.y),
			System.Math.Max(d.y, c.y));
		
		
		return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
	}
	
	public static Vector3 ViewHeightVector(Camera cameraRef)
	{
		// This is the ground point at screen bottom minus the ground point at screen top. The
		// first term is the bottom point because screen y 0 is the bottom.
		return ScreenToGround(cameraRef, new Vector2(Screen.width / 2, 0)) - ScreenToGround(cameraRef, new Vector2(Screen.width / 2, Screen.height));
	}

	public static Vector3 ViewWidthVector(Camera cameraRef)
	{
		return ScreenToGround(cameraRef, new Vector2(0, Screen.height / 2)) - ScreenToGround(cameraRef, new Vector2(Screen.width, Screen.height / 2));
	}

	public static Vector3 ScreenCenter(Camera cameraRef)
	{
		return ScreenToGround(cameraRef, new Vector2(Screen.width / 2, Screen.height / 2));
	}

	public static Vector2 ScreenCenterTile(Camera cameraRef)
	{
		return WorldToTile(ScreenCenter(cameraRef));
	}

	public static Vector2 WorldToTile(Vector3 position)
	{
		// The cast truncates toward zero, so tile 0 spans (-TileSize, TileSize). Example: x 0.32
		// gives 2.13, which becomes 2. x -0.1 gives -0.67, which becomes 0.
		return new Vector2((int)(position.x / TileSize), (int)(position.z / TileSize));
	}

	public static string TileLabel(Vector3 position)
	{
		return string.Format("{0}, {1}", (int)(position.x / TileSize), (int)(position.z / TileSize));
	}

	public static Vector2 WorldToTileFloat(Vector3 position)
	{
		return new Vector2(position.x / TileSize, position.z / TileSize);
	}
	
	public static Vector3 TileToWorld (Vector2 position)
	{
		// Returns the tile's minimum corner, not its centre. Example: (2, 3) gives (0.3, 0, 0.45).
		return new Vector3(position.x * TileSize, 0, position.y * TileSize);
	}

	/// <summary>
	/// Appends one quad to shared lists. Vertex order is min-min, max-x, max-y, max-max. Indices
	/// are taken from vertices.Count after the adds, so repeated calls stay aligned. UVs must
	/// follow the same vertex order.
	/// </summary>
	public static void AddTileQuad(List<Vector3> vertices, List<Vector2> uvs, List<int> indices, Vector2 position, Vector2 size, Rect uv)
	{
		//create the vertices of the quad
		vertices.Add (new Vector3(position.x, 0, position.y));
		vertices.Add (new Vector3(position.x + size.x, 0, position.y));
		vertices.Add (new Vector3(position.x, 0, position.y + size.y));
		vertices.Add (new Vector3(position.x + size.x, 0, position.y + size.y));
		
		//Create the indicies for the triangles
		//Winding order matters here. Clockwise of counterclockwise, but keep it consistent.
		indices.Add (vertices.Count - 4);
		// The triangles are (0,2,1) and (2,3,1), relative to this quad's first vertex.
		indices.Add (vertices.Count - 2);
		indices.Add (vertices.Count - 3);
		
		indices.Add (vertices.Count - 2);
		indices.Add (vertices.Count - 1);
		indices.Add (vertices.Count - 3);
		
		//Create the UVs
		uvs.Add(new Vector2(uv.xMin, uv.yMin));
		uvs.Add(new Vector2(uv.xMax, uv.yMin));
		uvs.Add(new Vector2(uv.xMin, uv.yMax));
		uvs.Add(new Vector2(uv.xMax, uv.yMax));
	}
}
