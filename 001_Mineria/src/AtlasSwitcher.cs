using UnityEngine;

/// <summary>
/// Moves the sprites under an object to the grayscale copy of their atlas and back. The copy is
/// the atlas prefab of the same name with the postfix added.
/// </summary>
public static class AtlasSwitcher
{
	public const string GrayscaleAtlasPostfix = "_Gray";

	public static void SetGrayscaleAtals(GameObject go)
	{
		foreach (UISprite sprite in go.GetComponentsInChildren<UISprite>())
		{
			if (sprite.atlas != null && !sprite.IsGrayscaled())
			{
				_Switch(sprite, sprite.atlas.name + GrayscaleAtlasPostfix);
			}
		}
	}

	public static void ClearGrayscaleAtlas(GameObject go)
	{
		foreach (UISprite sprite in go.GetComponentsInChildren<UISprite>())
		{
			if (sprite.atlas != null && sprite.IsGrayscaled())
			{
				string name = sprite.atlas.name;
				_Switch(sprite, name.Substring(0, name.Length - GrayscaleAtlasPostfix.Length));
			}
		}
	}

	private static void _Switch(UISprite sprite, string atlasName)
	{
		GameObject prefab = Resources.Load(atlasName) as GameObject;
		UIAtlas atlas = (prefab != null) ? prefab.GetComponent<UIAtlas>() : null;
		if (atlas != null)
		{
			sprite.atlas = atlas;
		}
	}
}
