/*
 * Supplies one collision byte per pixel for a texture. It first looks in a static dictionary keyed
 * by texture. On a miss it extracts the bytes from the original pixels supplied by
 * ChangeableTextureCache.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evvivio {
  public static class PixelColliderCache {
    // Maps original non changeable textures to their collision pixels.
    private static Dictionary<Texture2D, byte[]> originalTextureToCollisionPixels = new Dictionary<Texture2D, byte[]>();

    public static byte[] GetOriginalTextureToCollisionPixels(Texture2D texture) {
      byte[] collisionPixels;
      if (!originalTextureToCollisionPixels.TryGetValue(texture, out collisionPixels)) {
        Color32[] pixels = ChangeableTextureCache.GetOriginalTexturePixels(texture);
        return ExtractCollisionPixels(pixels);
      }
      return collisionPixels;
    }

    public static byte[] ExtractCollisionPixels(Color32[] colorPixels) {
      var collisionPixels = new byte[colorPixels.Length];
      for (int i = 0; i < colorPixels.Length; i++) {
        // The collision value is the pixel's alpha, copied in the same order as the colour array.
        collisionPixels[i] = colorPixels[i].a;
      }
      return collisionPixels;
    }
  }
}
