/*
 * Keeps the pixel array read from each texture on its first request, keyed by the texture
 * reference, and hands back that same array on every later call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evvivio
{
    public static class ChangeableTextureCache
    {
        private static Dictionary<Texture2D, Color32[]> originalTextureToPixels = new Dictionary<Texture2D, Color32[]>();

        public static Color32[] GetOriginalTexturePixels(Texture2D texture)
        {
            Color32[] cached;
            if (!originalTextureToPixels.TryGetValue(texture, out cached))
            {
                cached = texture.GetPixels32();
                originalTextureToPixels.Add(texture, cached);
            }

            return cached;
        }
    }
}
