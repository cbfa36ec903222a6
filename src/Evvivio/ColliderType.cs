namespace Evvivio {
	/// <summary>
	/// The Unity colliders made from the pixels; Bounds makes none and uses the proxy circle.
	/// </summary>
	public enum ColliderType {
		PolygonCollider2D,
		EdgeCollider,
		Bounds
	}
}
