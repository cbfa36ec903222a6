using UnityEngine;

namespace Evvivio
{
    public class GenerateCollisionResult
    {
        /// <summary>
        /// Contact points from the issuing object.
        /// </summary>
        public CustomContactPoint2D[] SelfContactPoints;
        /// <summary>
        /// Contact points from the involved object.
        /// </summary>
        public CustomContactPoint2D[] OtherContactPoints;
        /// <summary>
        /// True when at least one sampled pixel of both objects overlapped.
        /// </summary>
        public bool DetectedCollision;
        /// <summary>
        /// Spread of contact points along the normal; zero with a single contact point.
        /// </summary>
        public float PenetrationDepth;
        public Vector2 Normal;
    }
}
