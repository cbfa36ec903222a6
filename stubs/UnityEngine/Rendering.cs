// Stand-in for the Unity engine, not the real one: textures keep their pixels in memory, and
// renderers only hold what they are given; nothing is drawn.
using System;

namespace UnityEngine {
	public enum TextureFormat { RGBA32 = 4 }

	public enum FilterMode { Point = 0 }

	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public class Texture2D : Object {
		private readonly Color32[] pixels;

		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true) {
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}

		public int width { get; private set; }
		public int height { get; private set; }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }

		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

		public void SetPixels32(Color32[] colors) {
			if (colors.Length != pixels.Length) {
				throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
			}
			colors.CopyTo(pixels, 0);
		}

		/// <summary>
		/// The coordinates index the array directly here, unlike Unity, which clamps or repeats
		/// them by wrapMode.
		/// </summary>
		public void SetPixel(int x, int y, Color color) { pixels[x + y * width] = color; }
		/// <summary>
		/// This is empty here, whereas in Unity Apply uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply(bool updateMipmaps = true) { }
	}

	public sealed class Sprite : Object {
		public Texture2D texture { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		/// <summary>
		/// The pivot is given normalized and read back in pixels, as in Unity.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
			return new Sprite {
				texture = texture,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit
			};
		}
	}

	public sealed class Material : Object { }

	public class Renderer : Behaviour {
		[SerializeField] private Material m_Material;
		[SerializeField] private int m_SortingOrder;
		[SerializeField] private int m_SortingLayerID;

		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
	}

	public sealed class SpriteRenderer : Renderer {
		[SerializeField] private Sprite m_Sprite;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
	}

	public sealed class LineRenderer : Renderer {
		[SerializeField] private Vector3[] m_Positions = new Vector3[2];
		[SerializeField] private Color m_StartColor = Color.white;
		[SerializeField] private Color m_EndColor = Color.white;

		public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
		public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }

		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_Positions[index]; }
	}
}
