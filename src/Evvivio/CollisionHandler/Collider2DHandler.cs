/*
 * Tests an EvvivioCollider's pixels against an ordinary Unity 2D collider. Both shapes are laid on
 * a pixel grid centred on the EvvivioCollider, and only the overlap of their rectangles is
 * scanned. A cell counts as a hit when the pixel reaches the iso threshold and the world point
 * lies inside the other collider. Self contacts come from BaseHandler, and contacts on the other
 * side come from the subclass's shape-specific GenerateContactPoint. The collected points are then
 * passed to FinalizeCollisionResult for a normal and depth.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evvivio.CollisionHandler
{
    public abstract class Collider2DHandler<T, U> : BaseHandler<U> where T : Collider2D where U : new()
    {
        protected abstract CustomContactPoint2D GenerateContactPoint(T owner, Vector2 position);

        protected Collider2DHandler()
        {
        }

        public GenerateCollisionResult GenerateCollisionResult(EvvivioCollider collider, T other, GenerateCollisionOptions options)
        {
            // The offset between the two transforms, in pixels at 100 per world unit.
            var pixelOffset = (other.transform.position - collider.transform.position) * 100;
            var rect = base.GetRect(collider);
            var otherRect = GetRect(other);
            otherRect.x += pixelOffset.x;
            otherRect.y += pixelOffset.y;
            // Clips the scan to the intersection of both rectangles. Example: the self square
            // spans -32..32, and an other rect of -50..50 shifted by 50 spans 0..100, so x runs
            // from 0 to 32. With no overlap, the loops never run and DetectedCollision stays
            // false.
            var top = Mathf.RoundToInt(Mathf.Max(rect.yMin, otherRect.yMin));
            var bottom = Mathf.RoundToInt(Mathf.Min(rect.yMax, otherRect.yMax));
            var left = Mathf.RoundToInt(Mathf.Max(rect.xMin, otherRect.xMin));
            var right = Mathf.RoundToInt(Mathf.Min(rect.xMax, otherRect.xMax));
            return DetectCollisions(ref options, collider, other, pixelOffset, top, bottom, left, right);
        }

        protected GenerateCollisionResult DetectCollisions(ref GenerateCollisionOptions options, EvvivioCollider collider, T other,
            Vector3 pixelOffset, int top, int bottom, int left, int right)
        {
            var result = new GenerateCollisionResult();
            List<CustomContactPoint2D> selfContactPoints = null;
            List<CustomContactPoint2D> otherContactPoints = null;
            var done = false;

            for (var y = top; y < bottom && !done; ++y)
            {
                for (var x = left; x < right; ++x)
                {
                    int selfX = x;
                    int selfY = y;
                    // Converts the centred grid coordinate back to a texture pixel index for the
                    // EvvivioCollider.
                    selfX += collider.Diameter / 2;
                    selfY += collider.Diameter / 2;

                    // The int cast truncates toward zero, so any sub-pixel offset is dropped for
                    // the other side.
                    int otherX = x - (int)pixelOffset.x;
                    int otherY = y - (int)pixelOffset.y;

                    var otherPosition = new Vector2(otherX / 100f + other.transform.position.x, otherY / 100f + other.transform.position.y);

                    
                    var selfPass = collider.GetRotatedPixel(selfX, selfY, false) >= collider.IsoValueThreshold;
                    if (!selfPass || !IsSolid(other, otherPosition)) continue;
                    
                    result.DetectedCollision = true;
                    if (options.GenerateSelfCollisionObject)
                    {
                        if (selfContactPoints == null) selfContactPoints = new List<CustomContactPoint2D>();
                        // In Texture mode only the first self contact is kept.
                        if ((collider.Mode != PixelColliderMode.Texture || selfContactPoints.Count == 0))
                            selfContactPoints.Add(GenerateContactPoint(collider, selfX, selfY, options.OtherAccuracy));
                    }
                    if (options.GenerateOtherCollisionObject)
                    {
                        if (otherContactPoints == null) otherContactPoints = new List<CustomContactPoint2D>();
                        otherContactPoints.Add(GenerateContactPoint(other, otherPosition));
                    }
                    // Stops at the first hit when the collider is in Texture mode or when no
                    // contact lists were requested. The done flag is needed because break exits
                    // only the inner loop.
                    if (collider.Mode == PixelColliderMode.Texture || (!options.GenerateOtherCollisionObject && !options.GenerateSelfCollisionObject))
                    {
                        done = true;
                        break;
                    }
                }
            }

            if (selfContactPoints != null) result.SelfContactPoints = selfContactPoints.ToArray();
            if (otherContactPoints != null) result.OtherContactPoints = otherContactPoints.ToArray();

            // A missing Rigidbody2D is passed as null and counted as zero velocity.
            FinalizeCollisionResult(result, collider.GetComponent<Rigidbody2D>(), other.GetComponent<Rigidbody2D>());

            return result;
        }

        protected bool IsSolid(T other, Vector2 position)
        {
            return other.OverlapPoint(position);
        }
        protected Rect GetRect(Collider2D collider)
        {
            var bounds = collider.bounds;
            // The rectangle spans from minus to plus the full bounds size, so it is twice the
            // bounds wide. It is centred on the transform position, not on the bounds centre.
            return Rect.MinMaxRect(-bounds.size.x * 100f, -bounds.size.y * 100f, bounds.size.x * 100f, bounds.size.y * 100f);
        }
    }

}
