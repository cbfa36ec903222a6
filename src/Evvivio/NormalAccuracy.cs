namespace Evvivio {
	/// <summary>
	/// The value is the radius in pixels that GetNormalAt samples; Zero gives no normal.
	/// </summary>
	public enum NormalAccuracy {
		Zero = 0,
		Normal = 3
	}
}
