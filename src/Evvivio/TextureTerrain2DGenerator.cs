using UnityEngine;

namespace Evvivio {
  /// <summary>
  /// Builds the terrain from Texture, and from BackTexture when one is given: each block's front
  /// texture, back texture and collider (from the alpha) get the pixels of its PixelArea.
  /// </summary>
  public class TextureTerrain2DGenerator : Terrain2DGenerator {
    public Texture2D Texture;
    public Texture2D BackTexture;

    public override void Generate() {
      terrain2D.Generate(Texture.width, Texture.height, BackTexture != null);

      Color32[] pixels = Texture.GetPixels32();
      Color32[] backPixels = BackTexture != null ? BackTexture.GetPixels32() : null;

      foreach (var block in terrain2D.Blocks) {
        block.FrontTexture.SetPixels(pixels, Texture.width, Texture.height, Texture, block.PixelArea);
        block.Collider.SetPixels(block.FrontTexture.Pixels, (int)block.PixelArea.width, (int)block.PixelArea.height);
        if (block.BackTexture) {
          block.BackTexture.SetPixels(backPixels, BackTexture.width, BackTexture.height, BackTexture, block.PixelArea);
        }
      }
    }
  }
}
