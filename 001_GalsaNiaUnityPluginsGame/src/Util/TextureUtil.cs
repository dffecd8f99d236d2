/*
 * Produces a new gray-scale copy of a texture. Each pixel's red, green and blue are replaced with
 * their weighted sum, equal thirds by default, and alpha is kept. The source texture must be
 * readable for GetPixel to work.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    static class TextureUtil
    {
        public static Texture2D GrayScale(this Texture2D texture, float r=1/3f, float g=1/3f, float b=1/3f) {
            var newTexture = new Texture2D(texture.width, texture.height);
            for (int x = 0; x < texture.width; x++) {
                for (int y = 0; y < texture.height; y++) {
                    Color pixel = texture.GetPixel(x, y);
                    float gray = r * pixel.r + g * pixel.g + b * pixel.b;
                    pixel.r = pixel.g = pixel.b = gray;
                    newTexture.SetPixel(x, y, pixel);
                }
            }
            // Apply uploads the pixel changes so the new texture can be rendered.
            newTexture.Apply();
            return newTexture;
        }
    }
}
