/*
 * Value struct holding a flag and a NormalAccuracy setting for self and for other.
 */
namespace Evvivio {
	public struct GenerateCollisionOptions {
		public bool GenerateSelfCollisionObject;
		public bool GenerateOtherCollisionObject;
		public NormalAccuracy SelfAccuracy;
		public NormalAccuracy OtherAccuracy;
	}
}
