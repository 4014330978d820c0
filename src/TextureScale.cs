/*
 * Resizes a texture's pixels by bilinear sampling and writes them back into the same Texture2D.
 * All source pixels are read before the resize, and the blended array is then set and applied.
 */
using UnityEngine;

/// <summary>
/// Resizes a texture in place.
/// </summary>
public static class TextureScale
{
    /// <summary>
    /// Each new texel blends the four source texels around its position, weighted by distance.
    /// </summary>
    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        Color[] source = texture.GetPixels();
        int width = texture.width;
        int height = texture.height;
        var result = new Color[newWidth * newHeight];
        // Maps the first pixel to the first and the last to the last: width 4 to 7 gives 0.5, so x
        // 3 samples halfway between columns 1 and 2. A target size of 1 samples only column 0.
        float ratioX = newWidth > 1 ? (width - 1f) / (newWidth - 1f) : 0f;
        float ratioY = newHeight > 1 ? (height - 1f) / (newHeight - 1f) : 0f;

        for (int y = 0; y < newHeight; y++)
        {
            float fy = y * ratioY;
            int y0 = (int)fy;
            int y1 = Mathf.Min(y0 + 1, height - 1);
            float ty = fy - y0;
            for (int x = 0; x < newWidth; x++)
            {
                float fx = x * ratioX;
                int x0 = (int)fx;
                int x1 = Mathf.Min(x0 + 1, width - 1);
                float tx = fx - x0;
                Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], tx);
                Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], tx);
                result[y * newWidth + x] = Color.Lerp(bottom, top, ty);
            }
        }

        texture.Resize(newWidth, newHeight);
        texture.SetPixels(result);
        texture.Apply();
    }
}
