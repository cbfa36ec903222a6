namespace Evvivio {
	/// <summary>
	/// ReportAll gives every contact point; Texture keeps one and stops at the first hit.
	/// </summary>
	public enum PixelColliderMode {
		ReportAll,
		Texture
	}
}
