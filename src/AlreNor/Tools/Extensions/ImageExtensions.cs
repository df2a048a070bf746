/*
 * Rescales textures and sprites on the CPU by bilinear sampling, and converts textures to and from
 * PNG bytes. The sprite overload rescales its texture, then crops the result to the requested
 * size.
 */
using System;
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
    public static class ImageExtensions
    {
        private static readonly Vector2 PIVOT = new Vector2(0.5f, 0.5f);

        public static Sprite Rescale(this Sprite sprite, int width, int height, RESCALE_MODE fit = RESCALE_MODE.FIT)
        {
            var texture = sprite.texture.Rescale(width, height, fit);
            // COVER can produce a texture larger than requested, so the rect crops from the
            // texture origin: a 200x100 result asked for 100x100 gives a 100x100 sprite rect.
            var rect = new Rect(0, 0, Mathf.Min(width, texture.width), Mathf.Min(height, texture.height));
            return Sprite.Create(texture, rect, PIVOT);
        }

        public static Texture2D Rescale(this Texture2D texture, int width, int height,
            RESCALE_MODE fit = RESCALE_MODE.FIT)
        {
            var widthScale = width / (float) texture.width;
            var heightScale = height / (float) texture.height;
            // FIT takes the smaller ratio so the whole image fits, COVER the larger so both sides
            // are filled: 200x100 into 100x100 scales by 0.5 to 100x50 under FIT, and by 1 to
            // 200x100 under COVER.
            var scale = fit == RESCALE_MODE.COVER ? Mathf.Max(widthScale, heightScale) : Mathf.Min(widthScale, heightScale);
            var scaledSize = new Rect(0, 0, texture.width * scale, texture.height * scale);
            var scaled = new Texture2D((int) scaledSize.width, (int) scaledSize.height);
            for (var y = 0; y < scaled.height; y++)
            {
                for (var x = 0; x < scaled.width; x++)
                {
                    // Each target pixel is sampled at its centre in normalized coordinates.
                    scaled.SetPixel(x, y, texture.GetPixelBilinear((x + 0.5f) / scaled.width, (y + 0.5f) / scaled.height));
                }
            }
            scaled.Apply();
            return scaled;
        }

        public static byte[] GetBytes(this Texture2D texture)
        {
            byte[] bytes = null;
            try
            {
                bytes = texture.EncodeToPNG();
            }
            catch (Exception e)
            {
                // On failure the error is logged and null is returned.
                Debug.LogError(e);
            }

            return bytes;
        }

        public static Texture2D LoadTexture(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
            // image.
            var texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
            return texture;
        }
    }
}
