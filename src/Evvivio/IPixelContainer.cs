using UnityEngine;

namespace Evvivio {
	/// <summary>
	/// An object holding pixels in a grid placed in the world; the shapes use it to find which
	/// pixels they cover.
	/// </summary>
	public interface IPixelContainer {
		float PixelsPerUnit { get; }
		int Width { get; }
		int Height { get; }
		Vector3 GetPixelPosition(Vector3 worldPosition);
		Vector3 GetWorldPosition(Vector3 pixelPosition);
	}

	/// <summary>
	/// T is the pixel type: Color32 for textures, byte iso values for colliders.
	/// </summary>
	public interface IPixelContainer<T> : IPixelContainer {
	}
}
