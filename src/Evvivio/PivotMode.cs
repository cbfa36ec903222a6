using System;

namespace Evvivio {
	/// <summary>
	/// Where the pivot lies; 0 is the centre, and one vertical and one horizontal flag combine.
	/// Custom uses the given pivot instead.
	/// </summary>
	[Flags]
	public enum PivotMode {
		Center = 0,
		Top = 1,
		Bottom = 2,
		Left = 4,
		Right = 8,
		Custom = 16
	}
}
