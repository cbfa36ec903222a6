/*
 * Builds a Ring with 0 as its first size argument and the radius as its second, passing on the
 * world position and either a colour, an iso value or a per-pixel change function.
 */
using System;
using UnityEngine;

namespace Evvivio.Shapes {
	public class Circle : Ring {
		/// <summary>
		/// Erases: colour and iso value are cleared.
		/// </summary>
		public Circle(float radius, Vector2 worldPosition) 
				: base(0, radius,  worldPosition, new Color32(0, 0, 0, 0)) {}
		public Circle(float radius, Vector2 worldPosition, Color32 color) 
				: base(0, radius,  worldPosition, color) {}
		public Circle(float radius, Vector2 worldPosition, byte isoValue) 
				: base(0, radius,  worldPosition, isoValue) {}
		public Circle(float radius, Vector2 worldPosition, Action<CurrentPixelData> shapeChangeFunction) 
				: base(0, radius,  worldPosition, shapeChangeFunction) {}
	}
}
