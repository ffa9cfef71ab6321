/*
 * Draws a flat mesh over the area a grid leaves uncovered and fades it through a
 * MaterialAlphaAnimation on one material. SetGrid stores the grid and rebuilds the mesh at once.
 * The cell size is read only during that rebuild, so SetCellSize must come before SetGrid to take
 * effect. SetVisible and SetMiddleAlpha edit the animation's start, middle and end alpha. Disposal
 * writes the start alpha back into the material's color and then destroys the overlay object.
 */
using UnityEngine;
using Mineria.Data;
using System.Collections.Generic;

public sealed class AlphaOverlay : DisposableObject
{
	/// <summary>
	/// Holds the alpha settings and the target material, which the rebuild also assigns as the
	/// renderer's sharedMaterial, so alpha edits reach every user of that material.
	/// </summary>
	private Mineria.GUI.MaterialAlphaAnimation alpha;
	/// <summary>
	/// True while visible; while set, this class keeps the start, middle and end alpha equal.
	/// </summary>
	private bool alpha_locked;
	private GameObject instance;
	private float grid_scale;
	private IGridSize grid;

	public AlphaOverlay(Transform parent, Material material)
	{
		instance = new GameObject(StringTable.Get2(1990712885));
		instance.transform.parent = parent;

		// Stays inactive until the first rebuild activates it.
		instance.SetActive(false);

		alpha = instance.AddComponent<Mineria.GUI.MaterialAlphaAnimation>();
		alpha.Target = material;

		alpha.StartAlpha = 0f;
		alpha.MiddleAlpha = 0.2f;
		alpha.EndAlpha = 0f;

		alpha.EntrancePeriod = 0.3f;
		alpha.StaticPeriod = 1.5f;
		alpha.ExitPeriod = 1f;
	}

	public float GetMiddleAlpha()
	{
		return this.alpha.MiddleAlpha;
	}

	public void SetMiddleAlpha(float value)
	{
		if (IsVisible())
		{
			// While visible, all three values are set so the overlay holds the new value; while
			// hidden, only the peak used by the next fade-in changes.
			alpha.StartAlpha = alpha.EndAlpha = alpha.MiddleAlpha = value;
		}
		else
		{
			alpha.MiddleAlpha = value;
		}
	}

	public bool IsVisible()
	{
		return this.alpha_locked;
	}

	public void SetVisible(bool value)
	{
		if (alpha_locked != value)
		{
			if (value)
			{
				alpha.StartAlpha = alpha.EndAlpha = alpha.MiddleAlpha;
			}
			else
			{
				// Hiding sets the end alpha to 0, shortens the hold to 0.7 and restarts the
				// animation; showing starts nothing by itself.
				alpha.EndAlpha = 0f;
				alpha.StaticPeriod = 0.7f;
				alpha.StartAnimation();
			}

			alpha_locked = value;
		}
	}

	public GameObject GetOverlayObject()
	{
		return this.instance;
	}

	public float GetCellSize()
	{
		return this.grid_scale;
	}

	public void SetCellSize(float value)
	{
		this.grid_scale = value;
	}

	public IGridSize GetGrid()
	{
		return this.grid;
	}

	public void SetGrid(IGridSize value)
	{
		this.grid = value;
		UpdateGrid();
	}

	protected override void _DisposeInternal()
	{
		// The material is shared, so its alpha is reset to StartAlpha rather than left as it is.
		if (alpha != null && alpha.Target != null)
		{
			Color v = alpha.Target.color;
			v.a = alpha.StartAlpha;
			alpha.Target.color = v;
		}

		ReferenceUtil.DestroyAndClear(ref this.instance);
	}

	private bool IsBlocked(int x, int y)
	{
		// A missing grid or out-of-range coordinates count as blocked.
		bool value = true;

		if (grid != null &&
			0 <= x && x < grid.Columns &&
			0 <= y && y < grid.Rows)
		{
			value = !grid.HasCell(x, y);
		}

		return value;
	}

	private void UpdateGrid()
	{
		List<Vector3> vert = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> ind = new List<int>();

		if (grid != null)
		{
			// The corner grid is one larger in each direction; each present cell marks its four
			// corners, so a corner stays false only when no adjacent cell exists.
			BitGrid utility_grid = new BitGrid(grid.Columns + 1, grid.Rows + 1);

			for (int x = 0; x < grid.Columns; ++x)
			{
				for (int y = 0; y < grid.Rows; ++y)
				{
					if (!IsBlocked(x, y))
					{
						utility_grid[x + 0, y + 0] =
						utility_grid[x + 1, y + 0] =
						utility_grid[x + 0, y + 1] =
						utility_grid[x + 1, y + 1] = true;
					}
				}
			}

			for (int x = 0; x < utility_grid.Columns; ++x)
			{
				for (int y = 0; y < utility_grid.Rows; ++y)
				{
					// Each unmarked corner gets one quad of grid_scale size; with 4 columns,
					// corner x = 0 is placed at grid_scale * (0 - 2 - 0.5) = -2.5 * grid_scale.
					if (!utility_grid[x, y])
					{
						CoordinateConverter.AddTileQuad(
							vert, uv, ind,
							new Vector2(grid_scale *
								(x - grid.Columns / 2f - 0.5f),
								grid_scale *
								(y - grid.Rows / 2f - 0.5f)),
							new Vector2(grid_scale, grid_scale), new Rect(0f, 0f, 0.5f, 0.5f));
					}
				}
			}
		}

		if (this.instance != null)
		{
			MeshFilter filter = instance.GetComponent<MeshFilter>();
			if (filter == null)
			{
				filter = instance.AddComponent<MeshFilter>();
			}

			MeshRenderer renderer = instance.GetComponent<MeshRenderer>();
			if (renderer == null)
			{
				renderer = instance.AddComponent<MeshRenderer>();
			}

			// Each rebuild assigns a new Mesh; a null grid yields an empty one.
			filter.mesh = new Mesh
			{
				vertices = vert.ToArray(),
				uv = uv.ToArray(),
				triangles = ind.ToArray()
			};

			renderer.sharedMaterial = this.alpha.Target;

			instance.SetActive(true);

			// When hidden, the fade restarts from 0 with the 1.5 hold; when visible, the equal
			// alpha values are left untouched.
			if (!IsVisible())
			{
				alpha.StaticPeriod = 1.5f;
				alpha.StartAlpha = 0f;
			}
			alpha.StartAnimation();
		}
	}
}
