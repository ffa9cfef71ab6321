/*
 * Two pixel helpers for Texture2D. Downscale builds a new RGB24 texture by taking one source pixel
 * from each Size by Size block. Blur runs a separable box blur in place, first along rows and then
 * along columns, using running sums, and returns the same texture.
 */
using UnityEngine;
using Mineria.Data;

public static class TextureExtensions
{
	public static Texture2D Downscale(this Texture2D texture, int Size)
	{
		// Integer division drops remainders: 203 by 100 at Size 4 gives 50 by 25, and a Size of 0
		// throws.
		Texture2D result = new Texture2D(texture.width / Size, texture.height / Size, TextureFormat.RGB24, false);
		Color[] Colors = result.GetPixels();
		Color[] TempColors = texture.GetPixels();

		for (int i = 0; i < Colors.Length; ++i)
		{
			// Result pixel i reads source (Size * (i % width), Size * (i / width)); for example, i
			// = 51 at width 50 and Size 4 reads (4, 4).
			int xBase = (i % result.width) * Size;
			int yBase = (i / result.width) * Size;

			if (yBase * texture.width + xBase < TempColors.Length)
				Colors[i] = TempColors[yBase * texture.width + xBase];
		}

		result.SetPixels(Colors);
		result.Apply();

		return result;
	}

	public static Texture2D Blur(this Texture2D texture, int size)
	{
		Color[] colors = texture.GetPixels();
		int xSize = texture.width;
		int ySize = texture.height;
		int k;
		// The window spans halfSize on each side, so size 4 and size 5 both average 5 pixels.
		int halfSize = size / 2;
		int base_idx;
		int i;
		Color[] tempColors = new Color[Mathf.Max(xSize, ySize)];

		base_idx = 0;
		float r;
		float g;
		float b;
		for (int iY = 0; iY < ySize; iY++)
		{
			int n = 0;
			r = 0.0f; g = 0.0f; b = 0.0f;

			for (int iX = -halfSize; iX < xSize; iX++)
			{
				// Drops the pixel leaving the window on the left and adds the one entering on the
				// right; n counts the pixels currently inside.
				k = iX - halfSize - 1;
				if (k >= 0)
				{
					Color color = colors[base_idx + k];
					r -= color.r;
					g -= color.g;
					b -= color.b;
					--n;
				}

				k = iX + halfSize;
				if (k < xSize)
				{
					Color color = colors[base_idx + k];
					r += color.r;
					g += color.g;
					b += color.b;
					++n;
				}
				// Only indices from 0 onward are written; near edges fewer pixels are averaged,
				// for example columns 0 to 2 for column 0 at halfSize 2.
				if (iX < 0)
					continue;
				tempColors[iX].r = r / n;
				tempColors[iX].g = g / n;
				tempColors[iX].b = b / n;
			}

			for (i = 0; i < xSize; i++)
				colors[base_idx + i] = tempColors[i];
			base_idx += xSize;
		}

		int lowerIdx = -(halfSize + 1) * xSize;
		int upperIdx = (int)(halfSize) * xSize;
		for (i = 0; i < xSize; i++)
		{
			int n = 0;
			r = 0.0f; g = 0.0f; b = 0.0f;

			// base_idx tracks row iY, so lowerIdx reaches row iY - halfSize - 1 and upperIdx
			// reaches row iY + halfSize.
			base_idx = -halfSize * xSize + i;
			for (int iY = -halfSize; iY < ySize; iY++)
			{
				k = iY - halfSize - 1;
				if (k >= 0)
				{
					Color color = colors[base_idx + lowerIdx];
					r -= color.r;
					g -= color.g;
					b -= color.b;
					--n;
				}

				k = iY + halfSize;
				if (k < ySize)
				{
					Color color = colors[base_idx + upperIdx];
					r += color.r;
					g += color.g;
					b += color.b;
					++n;
				}

				if (iY >= 0)
				{
					tempColors[iY].r = r / n;
					tempColors[iY].g = g / n;
					tempColors[iY].b = b / n;
				}

				base_idx += xSize;
			}

			for (int iY = 0; iY < ySize; iY++)
				colors[iY * xSize + i] = tempColors[iY];
		}

		texture.SetPixels(colors);
		// Apply uploads the changed pixels; the caller's texture itself is modified.
		texture.Apply();
		return texture;
	}
}
