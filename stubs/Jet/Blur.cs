// Stand-in for the Jet framework's Blur: a box blur of a texture's pixels.
using UnityEngine;

public class Blur
{
	/// <summary>
	/// Returns a new texture of the same size: iterations passes of a (2 * radius + 1) box blur,
	/// horizontal then vertical, with edge pixels repeated.
	/// </summary>
	public Texture2D FastBlur(Texture2D image, int radius, int iterations)
	{
		int width = image.width;
		int height = image.height;
		Color[] pixels = image.GetPixels();
		Color[] buffer = new Color[pixels.Length];

		for (int pass = 0; pass < iterations; pass++)
		{
			BlurLine(pixels, buffer, width, height, radius, true);
			BlurLine(buffer, pixels, width, height, radius, false);
		}

		Texture2D result = new Texture2D(width, height);
		result.SetPixels(pixels);
		result.Apply();
		return result;
	}

	private static void BlurLine(Color[] source, Color[] target, int width, int height, int radius, bool horizontal)
	{
		int lines = horizontal ? height : width;
		int length = horizontal ? width : height;
		float weight = 1.0f / (2 * radius + 1);

		for (int line = 0; line < lines; line++)
		{
			for (int i = 0; i < length; i++)
			{
				Color sum = new Color(0.0f, 0.0f, 0.0f, 0.0f);
				for (int k = -radius; k <= radius; k++)
				{
					int j = Mathf.Clamp(i + k, 0, length - 1);
					sum += horizontal ? source[line * width + j] : source[j * width + line];
				}
				if (horizontal)
				{
					target[line * width + i] = sum * weight;
				}
				else
				{
					target[i * width + line] = sum * weight;
				}
			}
		}
	}
}
