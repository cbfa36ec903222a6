/*
 * Shared base for the collision handlers. It gives each concrete handler type one static instance
 * and turns pixel coordinates of an EvvivioCollider into world-space contact points.
 * FinalizeCollisionResult then reduces the collected contact points to a single normal and a
 * penetration depth. Self contact points are preferred for the normal, with other points used only
 * when there are no self points. Relative velocity is the fallback when the summed normals come
 * out zero.
 */
using UnityEngine;
using System;

namespace Evvivio.CollisionHandler
{
    public abstract class BaseHandler<U> where U : new()
    {
        /// <summary>
        /// Created once per handler type when the type is initialized, using U's parameterless
        /// constructor.
        /// </summary>
        public static readonly U Instance = new U();

        protected BaseHandler()
        {
        }

        public Rect GetRect(EvvivioCollider collider)
        {
            // A square in pixel units centred on the collider's origin. Diameter is an int here,
            // so the halving truncates: Diameter 64 gives a square from -32 to 32 on both axes.
            return new Rect(-collider.Diameter / 2, -collider.Diameter / 2, collider.Diameter, collider.Diameter);
        }

        public CustomContactPoint2D GenerateContactPoint(EvvivioCollider owner, float x, float y, NormalAccuracy accuracy)
        {
            // This shifts texture pixel indices, whose origin is at the corner, to coordinates
            // centred on the collider. It then scales them at 100 pixels per world unit. For
            // Diameter 64 and x = 40: 40 - 32 = 8, so the point lies 0.08 units right of the
            // transform. No rotation is applied here.
            x -= owner.Diameter / 2;
            y -= owner.Diameter / 2;
            var position = new Vector2(x / 100f, y / 100f) + (Vector2)owner.transform.position;
            var normal = owner.GetNormalAt(position, accuracy);
            return new CustomContactPoint2D() { Normal = normal, Point = position };
        }

        protected static void FinalizeCollisionResult(GenerateCollisionResult result, Rigidbody2D rigidbody2D, Rigidbody2D otherRigidbody2D)
        {
            CalculateCollisionNormal(result);
            // The normal is still zero when there were no contact points or when the summed
            // normals cancelled out. If both bodies are missing or still, the fallback stays zero
            // too, because Normalize leaves a zero vector unchanged.
            if (result.Normal.sqrMagnitude <= float.Epsilon)
            {
                result.Normal =
                    (rigidbody2D ? rigidbody2D.velocity : Vector2.zero) -
                    (otherRigidbody2D ? otherRigidbody2D.velocity : Vector2.zero);
                result.Normal.Normalize();
            }

            CalculatePenetrationDepth(result);
        }

        private static void CalculateCollisionNormal(GenerateCollisionResult result)
        {
            // The sum starts from result.Normal, which is zero for a freshly created result.
            if (result.SelfContactPoints != null && result.SelfContactPoints.Length > 0)
            {
                for (var i = 0; i < result.SelfContactPoints.Length; i++)
                    result.Normal += result.SelfContactPoints[i].Normal;
                result.Normal.Normalize();
            }
            else if (result.OtherContactPoints != null && result.OtherContactPoints.Length > 0)
            {
                for (var i = 0; i < result.OtherContactPoints.Length; i++)
                    result.Normal += result.OtherContactPoints[i].Normal;
                result.Normal.Normalize();
            }
        }

        private static void CalculatePenetrationDepth(GenerateCollisionResult result)
        {
            // With no contact points, both loops are skipped and the result is float.MinValue -
            // float.MaxValue, which overflows to negative infinity.
            var minDepth = float.MaxValue;
            var maxDepth = float.MinValue;

            if (result.SelfContactPoints != null && result.SelfContactPoints.Length > 0)
                for (var i = 0; i < result.SelfContactPoints.Length; i++)
                {
                    // Each point is projected onto the normal, and the depth is the spread between
                    // the extreme projections. Example: normal (1,0) with points at x 2.0 and 2.3
                    // gives -2.0 and -2.3, so the depth is 0.3.
                    var selfDepth = -Vector2.Dot(result.Normal, result.SelfContactPoints[i].Point);
                    minDepth = Math.Min(selfDepth, minDepth);
                    maxDepth = Math.Max(selfDepth, maxDepth);
                }
            else if (result.OtherContactPoints != null && result.OtherContactPoints.Length > 0)
                for (var i = 0; i < result.OtherContactPoints.Length; i++)
                {
                    // Using the reversed normal flips the sign of every projection, which leaves
                    // the max-minus-min spread unchanged.
                    var otherDepth = -Vector2.Dot(-result.Normal, result.OtherContactPoints[i].Point);
                    minDepth = Math.Min(otherDepth, minDepth);
                    maxDepth = Math.Max(otherDepth, maxDepth);
                }
                    

            result.PenetrationDepth = maxDepth - minDepth;
        }
    }
}
