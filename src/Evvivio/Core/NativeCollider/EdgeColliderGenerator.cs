using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evvivio.Core.NativeCollider {
	[Serializable]
	public class EdgeColliderGenerator : NativeCollider2DGenerator {
		[SerializeField] private EdgeCollider2D[] colliders = new EdgeCollider2D[0];

		public EdgeColliderGenerator(EvvivioCollider evvivioCollider) : base(evvivioCollider) { }

		/// <summary>
		/// One EdgeCollider2D for each surface, using the trigger flag and material of the pixel
		/// collider. A surface is a closed loop, so its chain ends on its first point again.
		/// </summary>
		protected override void SetPath(Vector2[] path, int index) {
			var collider = this.evvivioCollider.gameObject.AddComponent<EdgeCollider2D>();
			collider.isTrigger = this.evvivioCollider.IsTrigger;
			collider.sharedMaterial = this.evvivioCollider.Material;
			collider.points = path.Concat(new[] { path[0] }).ToArray();
			this.colliders[index] = collider;
		}

		protected override void PrepareCollider(List<Contour.Surface> surfaces) {
			// Runs before SetPath, which fills this array by surface index.
			this.colliders = new EdgeCollider2D[surfaces.Count];
		}
	}
}
