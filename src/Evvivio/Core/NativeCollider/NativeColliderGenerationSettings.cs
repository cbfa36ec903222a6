/*
 * Serializable generator settings: mask halvings and the smoothing and optimizing angle
 * thresholds.
 */
using System;

namespace Evvivio.Core.NativeCollider {
	[Serializable]
	public class NativeColliderGenerationSettings {
		public int SmoothPathAngleThreshold;
		public int ReduceResolutionTimes = 1;
		public int OptimizePathAngleThreshold = 5;
	}
}
