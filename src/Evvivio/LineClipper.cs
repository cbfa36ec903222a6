/*
 * Clips a segment to an axis-aligned rectangle by the parametric Liang–Barsky method: the segment
 * is start + t·(dx, dy) for t in [0, 1], and each rectangle edge either rejects it or narrows [t0,
 * t1]. The three overloads share this loop and differ in how the segment is given and returned: a
 * ray whose direction is the segment, points changed in place by ref, or out copies. Each returns
 * false when the segment lies outside.
 */
using UnityEngine;

namespace Evvivio {
	public static class LineClipper {

		/// <summary>
		/// The segment runs from the origin to origin + direction, since t1 starts at 1. The 2D
		/// start drops z, while end keeps the origin's z; on false both equal the origin.
		/// </summary>
		public static bool Clip(Ray ray, out Vector2 start, out Vector3 end, Rect clipArea) {
			start = ray.origin;
			end = ray.origin;

			double dx = ray.direction.x, dy = ray.direction.y;

			double t0 = 0;
			double t1 = 1;

			// Order is left, right, bottom, top; a negative constant means the segment enters
			// through that edge, a positive one that it leaves.
			double[] constants = {-dx, dx, -dy, dy};
			double[] bounds = {
				ray.origin.x - clipArea.xMin, clipArea.xMax - start.x,
				ray.origin.y - clipArea.yMin, clipArea.yMax - start.y
			};

			for (byte edge = 0; edge < 4; edge++) {
				// A segment parallel to an edge and outside it is rejected. One inside skips both
				// branches, so the infinite or NaN quotient below is never used.
				if (constants[edge] == 0 && bounds[edge] < 0) {
					return false;
				}

				var intersect = bounds[edge] / constants[edge];
				// Entering edges can only raise t0 and leaving edges only lower t1; once t0 would
				// pass t1 no part remains.
				if (constants[edge] < 0)
					{
						if (intersect > t1)
							return false;
						if (intersect > t0)
							t0 = intersect;
					}
				else if (constants[edge] > 0)
					{
						if (intersect < t0)
							return false;
						if (intersect < t1)
							t1 = intersect;
					}
			}

			// End is computed before start is moved, because both use the unclipped start.
			end.x = (float)(start.x + t1 * dx);
			end.y =  (float)(start.y + t1 * dy);

			start.x += (float)(t0 * dx);
			start.y += (float)(t0 * dy);
			return true;
		}

		/// <summary>
		/// From (-1, 0.5) to (2, 0.5) in the unit square: dx = 3, the left edge gives t0 = 1/3, the
		/// right gives t1 = 2/3, and the ends become x = 0 and x = 1. On false both refs stay
		/// unchanged.
		/// </summary>
		public static bool Clip(ref Vector2 start, ref Vector2 end, Rect clipArea) {
			double dx = end.x - start.x, dy = end.y - start.y;

			double t0 = 0;
			double t1 = 1;

			double[] constants = { -dx, dx, -dy, dy };
			double[] bounds = {
				start.x - clipArea.xMin, clipArea.xMax - start.x,
				start.y - clipArea.yMin, clipArea.yMax - start.y
			};

			for (byte edge = 0; edge < 4; edge++) {
				if (constants[edge] == 0 && bounds[edge] < 0) {
					return false;
				}

				var intersect = bounds[edge] / constants[edge];
				if (constants[edge] < 0) {
					if (intersect > t1)
						return false;
					if (intersect > t0)
						t0 = intersect;
				} else if (constants[edge] > 0) {
					if (intersect < t0)
						return false;
					if (intersect < t1)
						t1 = intersect;
				}
			}

			// Order matters here too: start is updated in place last, after end has read it.
			end.x = (float)(start.x + t1 * dx);
			end.y = (float)(start.y + t1 * dy);

			start.x += (float)(t0 * dx);
			start.y += (float)(t0 * dy);
			return true;
		}

		/// <summary>
		/// Same as the ref overload, but the inputs stay untouched; on false the outputs are copies
		/// of the inputs.
		/// </summary>
		public static bool Clip(
			Vector2 start, Vector2 end,
			Rect clipArea,
			out Vector2 clippedStart, out Vector2 clippedEnd
			)
		{
			clippedStart = start;
			clippedEnd = end;

			double dx = end.x - start.x, dy = end.y - start.y;

			double t0 = 0;
			double t1 = 1;

			double[] constants = { -dx, dx, -dy, dy };
			double[] bounds = {
				start.x - clipArea.xMin, clipArea.xMax - start.x,
				start.y - clipArea.yMin, clipArea.yMax - start.y
			};

			for (byte edge = 0; edge < 4; edge++) {
				if (constants[edge] == 0 && bounds[edge] < 0) {
					return false;
				}

				var intersect = bounds[edge] / constants[edge];
				if (constants[edge] < 0) {
					if (intersect > t1)
						return false;
					if (intersect > t0)
						t0 = intersect;
				} else if (constants[edge] > 0) {
					if (intersect < t0)
						return false;
					if (intersect < t1)
						t1 = intersect;
				}
			}

			clippedEnd.x = (float)(start.x + t1 * dx);
			clippedEnd.y = (float)(start.y + t1 * dy);

			clippedStart.x += (float)(t0 * dx);
			clippedStart.y += (float)(t0 * dy);
			return true;
		}
	}
}
