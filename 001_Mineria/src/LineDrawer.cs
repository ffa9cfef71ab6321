/*
 * Wraps a LineRenderer, 0.02 wide, on a new child object under the given parent. SetPoints
 * replaces every vertex, and a null path clears the line.
 */
using UnityEngine;
using Mineria.Data;

public sealed class LineDrawer : DisposableObject
{ 
	private LineRenderer linesrenderer;

	public LineDrawer(Transform parent)
	{
		GameObject obj = new GameObject(StringTable.Get2(1990692571));

		obj.transform.parent = parent;

		this.linesrenderer = obj.AddComponent<LineRenderer>();
		linesrenderer.SetWidth(0.02f, 0.02f);
	}

	public void SetPoints(Vector3[] path)
	{
		// A null path empties the line instead of throwing.
		if (path != null)
		{
			this.linesrenderer.SetVertexCount(path.Length);

			for (int index = 0; index < path.Length; index++)
			{
				this.linesrenderer.SetPosition(index, path[index]);
			}
		}
		else
		{
			this.linesrenderer.SetVertexCount(0);
		}
	}

	protected override void _DisposeInternal()
	{
		if (this.linesrenderer != null)
		{
			// The whole object is destroyed, not just the component, because the constructor
			// created it.
			UnityEngine.Object.Destroy(this.linesrenderer.gameObject);

			this.linesrenderer = null;
		}
	}
}
