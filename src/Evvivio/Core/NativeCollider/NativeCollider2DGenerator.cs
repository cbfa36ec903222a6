/*
 * Builds Unity 2D colliders from an EvvivioCollider's pixel mask. Generate first removes every
 * Collider2D on that object, traces the mask with Contour (halved ReduceResolutionTimes times),
 * optionally smooths and simplifies each surface with PathOptimizer, then maps its points to local
 * units and passes each path to the subclass. PrepareCollider is called once with all surfaces,
 * before SetPath is called with each path and its index, so subclasses can size their storage
 * there. Generate runs from this constructor, so a subclass's overrides run before its own
 * constructor body.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evvivio.Core.NativeCollider {
	public abstract class NativeCollider2DGenerator {
		protected EvvivioCollider evvivioCollider;

		protected abstract void PrepareCollider(List<Contour.Surface> surfaces);
		protected abstract void SetPath(Vector2[] path, int index);

		public NativeCollider2DGenerator(EvvivioCollider evvivioCollider) {
			this.evvivioCollider = evvivioCollider;
			this.Generate();
		}

		public void Generate() {
			this.RemoveColliders(false);

			// Removal has already happened, so a null mask leaves the object with no generated
			// colliders.
			if (this.evvivioCollider.Pixels == null) {
				return;
			}

			var contour = new Contour(this.evvivioCollider.Pixels, this.evvivioCollider.Width, this.evvivioCollider.Height);
			contour.SolidThreshold = this.evvivioCollider.IsoValueThreshold;

			// Each pass halves both sizes, rounding down: a 100×60 mask becomes 50×30 after one
			// pass and 25×15 after two.
			for (int i = 0; i < this.evvivioCollider.ColliderGenerationSettings.ReduceResolutionTimes; i++) {
				contour.ReduceResolution();
			}

			this.CreateColliders(contour); 
		}

		private void CreateColliders(Contour contour) {
			var surfaces = contour.FindSurfaces();
			this.PrepareCollider(surfaces);

			for(int i = 0; i < surfaces.Count; i++) {
				var surface = surfaces[i];

				// Smoothing only runs at 45 degrees or more, so the default of 0 turns it off.
				if (this.evvivioCollider.ColliderGenerationSettings.SmoothPathAngleThreshold >= 45) {
					surface.Points = PathOptimizer.SmoothPath(surface.Points, this.evvivioCollider.ColliderGenerationSettings.SmoothPathAngleThreshold, contour.Width, contour.Height);
				}

				// A negative threshold turns path optimizing off; the default of 5 keeps it on.
				if (this.evvivioCollider.ColliderGenerationSettings.OptimizePathAngleThreshold >= 0) {
					surface.Points = PathOptimizer.OptimizePath(surface.Points, this.evvivioCollider.ColliderGenerationSettings.OptimizePathAngleThreshold);
				}

				this.GenerateCollider(surface, i, contour);
			}
		}

		protected void GenerateCollider(Contour.Surface surface, int index, Contour contour) {
			// The pivot is taken from the original mask size, not the reduced one, because
			// TransformPoint scales points back to original pixels.
			Vector2 pivotPixels = PivotHelper.GetPivotInPixels(new Vector2(evvivioCollider.Width, evvivioCollider.Height), this.evvivioCollider.PivotMode, this.evvivioCollider.Pivot);
			var offset = -pivotPixels / this.evvivioCollider.PixelsPerUnit;

			var path = new Vector2[surface.Points.Count];
			for(int i = 0; i < surface.Points.Count; i++) {
				// Each point goes from mask to local units, then is shifted so the pivot sits at
				// the origin.
				path[i] = this.TransformPoint(contour, this.evvivioCollider.Width, this.evvivioCollider.Height, surface.Points[i]) + offset;
			}
			this.SetPath(path, index);
		}

		/// <summary>
		/// With one reduction and 100 pixels per unit, contour point (3, 4) becomes (3.5, 4.5),
		/// then (7, 9), then (0.07, 0.09) before the pivot offset.
		/// </summary>
		private Vector2 TransformPoint(Contour contour, int originalWidth, int originalHeight, Vector2 point) {
			// Centerize
			point.x += 0.5f;
			point.y += 0.5f;

			// Align to the original pixel mask
			point.x *= 1 << this.evvivioCollider.ColliderGenerationSettings.ReduceResolutionTimes;
			// Each reduction halves the mask, so a reduced pixel covers 2 ^ ReduceResolutionTimes
			// original pixels on each side, whatever columns and rows were dropped.
			point.y*= 1 << this.evvivioCollider.ColliderGenerationSettings.ReduceResolutionTimes;

			// Scale to Unity 
			return point / this.evvivioCollider.PixelsPerUnit;
		}

		/// <summary>
		/// Removes every Collider2D on the object, whatever added it. In the editor
		/// DestroyImmediate is used; otherwise Destroy, which takes effect later in the frame.
		/// </summary>
		public virtual void RemoveColliders(bool destroy) {
			var colliders = this.evvivioCollider.GetComponents<Collider2D>();
			foreach(var collider in colliders) {
				if (Application.isEditor) {
					GameObject.DestroyImmediate(collider);
				} else {
					GameObject.Destroy(collider);
				}
			}
		}
	}
}
