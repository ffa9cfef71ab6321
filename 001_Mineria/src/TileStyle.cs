using UnityEngine;

/// <summary>
/// How the ground tiles of a map area are drawn: the atlas material, its rows and columns, the
/// tile size in map cells and whether tiles may be mirrored at random.
/// </summary>
public sealed class TileStyle
{
	public Material gqd;

	public int gqe;

	public int gqf;

	public float gqg;

	public float gqh;

	public bool gqi;

	public bool gqj;
}
