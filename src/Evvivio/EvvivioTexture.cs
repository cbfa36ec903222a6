/*
 * Keeps a Color32 array and the Texture2D shown through a Sprite on the required SpriteRenderer.
 * SetTexture can share the original texture and the pixels from ChangeableTextureCache until the
 * first edit. PrepareEditing then makes a private RGBA32 texture, and OnWillRenderObject uploads
 * the array before rendering while dirty. SetPixels builds a new texture from an array, optionally
 * cropped to a rectangle. Pivot, pivot mode and pixels-per-unit changes each create a new sprite.
 */
using Evvivio;
using UnityEngine;

namespace Evvivio {
	[ExecuteInEditMode]
	[RequireComponent(typeof(SpriteRenderer))]
	public class EvvivioTexture : MonoBehaviour, IPixelContainer<Color32> {
		public bool ShareTextureUntilDirty = true;

		/// <summary>
		/// Set by PrepareEditing, cleared once the pixels are uploaded in OnWillRenderObject.
		/// </summary>
		private bool isDirty;
		/// <summary>
		/// Awake clears it and SetPixels or SetTexture set it, so pixels assigned right after
		/// Instantiate, before Start, are not replaced by the serialized texture.
		/// </summary>
		private bool isInitialized;

		[SerializeField]
		private Texture2D texture;
		[SerializeField]
		private Color32[] pixels;

		/// <summary>
		/// True while the sprite still shows the original texture; PrepareEditing clears it.
		/// </summary>
		private bool textureIsShared = true;

		[SerializeField]
		private float pixelsPerUnit = 100;

		[SerializeField]
		private Vector2 pivot = new Vector2(0.5f, 0.5f);
		[SerializeField]
		private Sprite sprite;

		[SerializeField]
		private PivotMode pivotMode;

		public float PixelsPerUnit {
			get { return pixelsPerUnit; }
			set {
				if (pixelsPerUnit == value) {
					return;
				}
				pixelsPerUnit = value;
				UpdateSpriteRenderer();
			}
		}

		public Vector2 Pivot {
			get { return pivot; }
			set {
				if (pivot == value) {
					return;
				}
				pivot = value;
				UpdateSpriteRenderer();
			}
		}

		public PivotMode PivotMode {
			get { return pivotMode; }
			set {
				if (pivotMode == value) {
					return;
				}
				pivotMode = value;
				UpdateSpriteRenderer();
			}
		}

		public Texture2D Texture {
			get { return texture; }
		}

		public Color32[] Pixels {
			get { return pixels; }
		}

		public int Width {
			get { return Texture.width; }
		}

		public int Height {
			get { return Texture.height; }
		}

		public Vector3 GetPixelPosition(Vector3 worldPosition) {
			var pivotPosition = PivotHelper.GetPivotInPixels(new Vector2(Width, Height), PivotMode, Pivot);
			return UnitConversionHelper.WorldToPixelSpace(transform, worldPosition, (int)pivotPosition.x, (int)pivotPosition.y, PixelsPerUnit);
		}

		public Vector3 GetWorldPosition(Vector3 pixelPosition) {
			var pivotPosition = PivotHelper.GetPivotInPixels(new Vector2(Width, Height), PivotMode, Pivot);
			return UnitConversionHelper.PixelToWorldSpace(transform, pixelPosition, (int)pivotPosition.x, (int)pivotPosition.y, PixelsPerUnit);
		}

		/// <summary>
		/// A new Color32 array is all zero, so every pixel starts as transparent black.
		/// </summary>
		public void SetupEmpty(int width, int height) {
			SetPixels(new Color32[width * height], width, height);
		}

		/// <summary>
		/// Builds a fresh texture from the array; originalTexture only supplies the filter mode. A
		/// crop copies row by row: with originalWidth 100 and sourceRect at (10, 20), index 10 + 20
		/// * 100 = 2010 lands at (0, 0), and pixels is then reread so its size matches the cropped
		/// texture.
		/// </summary>
		public void SetPixels(Color32[] pixels, int originalWidth, int originalHeight, 
			Texture2D originalTexture = null, Rect sourceRect = default(Rect)) {
			this.pixels = pixels;
			texture = null;
			isInitialized = true;
			var originalRect =new Rect(0, 0, originalWidth, originalHeight);
			// A default Rect, also what SetTexture passes as new Rect(), means the whole image.
			if (sourceRect == default(Rect)) {
				sourceRect = originalRect;
			}
			var newTex = new Texture2D((int) sourceRect.width, (int) sourceRect.height, TextureFormat.RGBA32, false);
			if (originalTexture != null) {
				newTex.wrapMode = TextureWrapMode.Clamp;
				newTex.filterMode = originalTexture.filterMode;
			} else {
				newTex.wrapMode = TextureWrapMode.Clamp;
				newTex.filterMode = FilterMode.Point;
			}
			if (sourceRect == originalRect) {
				newTex.SetPixels32(pixels);
			}
			else {
				for (int y = (int) sourceRect.yMin; y < (int) sourceRect.yMax; ++y) {
					for (int x = (int) sourceRect.xMin; x < (int) sourceRect.xMax; ++x) {
						newTex.SetPixel(x - (int) sourceRect.xMin, y - (int) sourceRect.yMin, pixels[x + y*originalWidth]);
					}
				}
				this.pixels = newTex.GetPixels32();
			}
			newTex.Apply();
			texture = newTex;
			UpdateSpriteRenderer();
		}
		
		/// <summary>
		/// Sharing keeps the original texture on the sprite with pixels from the cache; otherwise
		/// the pixels are copied into a new texture through SetPixels.
		/// </summary>
		public void SetTexture(Texture2D texture) {
			isInitialized = true;
			this.texture = texture;
			textureIsShared = ShareTextureUntilDirty;
			if(textureIsShared) {
				pixels = ChangeableTextureCache.GetOriginalTexturePixels(Texture);
				UpdateSpriteRenderer();
			} else {
				SetPixels(Texture.GetPixels32(), texture.width, texture.height, texture, new Rect());
			}
		}

		public void SetPixel(int pixelX, int pixelY, Color32 value) {
			PrepareEditing();
			pixels[pixelX + pixelY*Texture.width] = value;
		}

		public Color32 GetPixel(int pixelX, int pixelY) {
			return pixels[pixelX + pixelY*Texture.width];
		}

		/// <summary>
		/// On the first edit the pixels are copied out and a same-sized texture with the same wrap
		/// and filter modes replaces the shared one; its contents arrive at the next
		/// OnWillRenderObject, since isDirty is set.
		/// </summary>
		public void PrepareEditing() {
			isDirty = true;
			if (textureIsShared) {
				textureIsShared = false;
				pixels = texture.GetPixels32();
				var ownTexture = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
				ownTexture.wrapMode = texture.wrapMode;
				ownTexture.filterMode  = texture.filterMode;
				texture = ownTexture;
				UpdateSpriteRenderer();
			}
		}

		private void Awake() {
			isInitialized = false;
		}

		/// <summary>
		/// Skips setup when pixels were already given after Awake.
		/// </summary>
		private void Start() {
			if (isInitialized) {
				return;
			}
			if (Texture) {
				SetTexture(Texture);
			}
		}

		private void UpdateSpriteRenderer() {
			// The cast relies on the required SpriteRenderer; the sprite covers the whole texture
			// with the pivot from PivotHelper.
			var renderer = (SpriteRenderer) GetComponent<Renderer>();
			if (Texture == null) {
				renderer.sprite = null;
				return;
			}
			sprite = Sprite.Create(Texture, new Rect(0,0,Texture.width, Texture.height), PivotHelper.GetPivot(pivotMode, pivot), PixelsPerUnit);
			renderer.sprite = sprite;
		}

		private void OnWillRenderObject() {
			if (isDirty) {
				Texture.SetPixels32(pixels);
				Texture.Apply(false);
				isDirty = false;
			}
		}
	}
}
