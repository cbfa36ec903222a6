/*
 * Splits one Texture2D into a grid of EvvivioTexture child objects of at most BlockSize pixels per
 * side. All of them sit under a single hidden proxy object and are laid out so the whole grid is
 * centred on this object. Changing the texture, the block size or the pixels per unit clears and
 * rebuilds every block. Changing the material only reassigns it on the renderers of the existing
 * blocks.
 */
using System;
using UnityEngine;

namespace Evvivio {
  [ExecuteInEditMode]
  public class LargeEvvivioTexture : MonoBehaviour {
    [Serializable]
    public class PixelChunkBlock {
      public EvvivioTexture Texture;
      public Rect PixelArea;
    }

    [SerializeField, HideInInspector]
    private GameObject proxyGO;

    [SerializeField, HideInInspector]
    private Material material;

    [SerializeField, HideInInspector]
    private PixelChunkBlock[] blocks;

    [SerializeField, HideInInspector]
    private int blocksX;

    [SerializeField, HideInInspector]
    private int blocksY;

    [SerializeField, HideInInspector]
    private Texture2D texture;

    [SerializeField, HideInInspector]
    private int blockSize = 512;

    [SerializeField, HideInInspector]
    private float pixelsPerUnit = 100;

    public PixelChunkBlock[] Blocks { get { return blocks; } }
    public int BlocksX { get { return blocksX; } }
    public int BlocksY { get { return blocksY; } }
    /// <summary>
    /// Each of these setters returns early on an unchanged value, so the rebuild in Generate runs
    /// only on a real change.
    /// </summary>
    public float PixelsPerUnit { get { return pixelsPerUnit; } set { if (pixelsPerUnit == value) { return; } pixelsPerUnit = value; Generate(); } }
    public Texture2D Texture { get { return texture; } set { if (texture == value) { return; } texture = value; Generate(); } }
    public int BlockSize { get { return blockSize; } set { if (blockSize == value) { return; } blockSize = value; Generate(); } }
    public Material Material {
      get { return material; }
      set {
        if (material == value) {
          return;
        }

        material = value;
        if (Blocks == null) {
          return;
        }

        // Expects each block's object to carry a Renderer.
        foreach (var block in Blocks) {
          block.Texture.gameObject.GetComponent<Renderer>().sharedMaterial = material;
        }
      }
    }

    /// <summary>
    /// Destroying the proxy also removes every block object parented under it.
    /// </summary>
    protected virtual void OnDestroy() {
      if (proxyGO != null) {
        GameObject.DestroyImmediate(proxyGO);
      }
    }

    protected virtual void Generate() {
      if (Texture == null) {
        Clear();
        return;
      }
      Generate(Texture.width, Texture.height);
    }

    void Generate(int width, int height) {
      Clear();

      // The full pixel array is read once and passed to every block together with that block's own
      // area. GetPixels32 requires the texture to be readable.
      Color32[] pixels = Texture.GetPixels32();

      proxyGO = new GameObject("LargeChangeableTexture.ProxyGO");
      proxyGO.hideFlags = HideFlags.NotEditable;
      proxyGO.transform.parent = transform;
      proxyGO.transform.localPosition = Vector3.zero;

      // A 1200×700 texture with 512-pixel blocks gives 3×2 blocks. The last column is 176 pixels
      // wide and the last row is 188 pixels high.
      blocksX = (int)Math.Ceiling(width / (float)BlockSize);
      blocksY = (int)Math.Ceiling(height / (float)BlockSize);

      blocks = new PixelChunkBlock[blocksX * blocksY];

      for (int y = 0; y < blocksY; y++) {
        for (int x = 0; x < blocksX; x++) {
          // Blocks are stored row by row, at index x + y * blocksX.
          PixelChunkBlock block = blocks[x + y * blocksX] = new PixelChunkBlock();

          int currentWidth = Mathf.Min(BlockSize, width - x * BlockSize);
          int currentHeight = Mathf.Min(BlockSize, height - y * BlockSize);

          var area = new Rect(x * BlockSize, y * BlockSize, currentWidth, currentHeight);
          block.PixelArea = area;

          // Takes the block centre in pixels, converts it to units, then subtracts half the full
          // size. With width 1200, 100 pixels per unit and x=2, the centre 1112 becomes 11.12 − 6
          // = 5.12.
          Vector2 pos = new Vector2(x * BlockSize + currentWidth / 2, (y * BlockSize + currentHeight / 2)) / pixelsPerUnit;
          pos -= new Vector2(width / pixelsPerUnit / 2, height / pixelsPerUnit / 2);

          GameObject go = new GameObject(
              string.Format("LargeChangeableTexture.Block({0}, {1})", x, y),
              new Type[] { typeof(EvvivioTexture) });
          go.GetComponent<Renderer>().sharedMaterial = Material;
          go.hideFlags = HideFlags.NotEditable;
          // The position is relative to the proxy, which sits on this object.
          go.transform.parent = proxyGO.transform;
          go.transform.localPosition = pos;

          block.Texture = go.GetComponent<EvvivioTexture>();
          block.Texture.PixelsPerUnit = pixelsPerUnit;
          block.Texture.SetPixels(pixels, Texture.width, Texture.height, Texture, block.PixelArea);
        }
      }
    }

    /// <summary>
    /// Drops the block array and removes the proxy together with all block objects.
    /// </summary>
    protected virtual void Clear() {
      blocks = null;
      GameObject.DestroyImmediate(proxyGO);
    }
  }
}
