/*
 * LoadAtlas gives the atlas's sprite material a texture when it has none. It strips two
 * StringTable substrings from pngPath to get a Resources path, decodes that TextAsset's bytes as
 * an image into a new Texture2D, and marks the atlas changed.
 */
using UnityEngine;

namespace Mineria.GUI
{
    public class UIAtlasPNG : UIAtlas
    {
        public string pngPath;
        public string texturePath;

        public void LoadAtlas()
        {
            if (spriteMaterial.mainTexture == null)
            {
                var textureAsset = pngPath.Replace(StringTable.Get2(1990702417), string.Empty).Replace(StringTable.Get2(1990702457), string.Empty);

                if (!string.IsNullOrEmpty(textureAsset))
                {
                    TextAsset textAsset = Resources.Load(textureAsset, typeof(TextAsset)) as TextAsset;

                    // The 4x4 size is only a placeholder, because LoadImage resizes the texture to
                    // the decoded image.
                    Texture2D newTexture = new Texture2D(4, 4);
                    newTexture.LoadImage(textAsset.bytes);
                    newTexture.Apply();

                    spriteMaterial.mainTexture = newTexture;
                    MarkAsChanged();
                    
                    textAsset = null;
                    newTexture = null;
                }
            }
        }
    }
}
