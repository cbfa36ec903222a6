using UnityEngine;
using System.Collections.Generic;

namespace Evvivio.CollisionHandler
{
    public abstract class Collider2DHandler<T, U> : BaseHandler<U> where T : Collider2D where U : new()
    {
        /// <summary>
        /// Maps a world-space overlap sample onto the owner's surface.
        /// </summary>
        protected abstract CustomContactPoint2D GenerateContactPoint(T owner, Vector2 position);

        protected Collider2DHandler()
        {
        }

        public GenerateCollisionResult GenerateCollisionResult(EvvivioCollider collider, T other, GenerateCollisionOptions options)
        {
            // Positions are scaled by 100 to work in pixels, matching GenerateContactPoint's
            // divide by 100.
            var pixelOffset = (other.transform.position - collider.transform.position) * 100;
            var rect = base.GetRect(collider);
            // Half-extent rect sized from the full bounds, so it spans twice the bounds on each
            // axis; overestimating only widens the scan.
            var otherRect = GetRect(other);
            otherRect.x += pixelOffset.x;
            otherRect.y += pixelOffset.y;
            // Intersection of the two rects; if they do not overlap, the loops below do not run.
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
            List<CustomContactPoint2D> list1 = null;
            List<CustomContactPoint2D> list2 = null;
            var done = false;

            for (var y = top; y < bottom && !done; ++y)
            {
                for (var x = left; x < right; ++x)
                {
                    int dp_x = x;
                    int dp_y = y;
                    // Shift from centred coordinates to the texture's zero-based grid.
                    dp_x += collider.Diameter / 2;
                    dp_y += collider.Diameter / 2;

                    // Truncating the offset can shift the sample by up to one pixel.
                    int bp_x = x - (int)pixelOffset.x;
                    int bp_y = y - (int)pixelOffset.y;

                    var bXy = new Vector2(bp_x / 100f + other.transform.position.x, bp_y / 100f + other.transform.position.y);

                    
                    var first = collider.GetRotatedPixel(dp_x, dp_y, false) >= collider.IsoValueThreshold;
                    if (!first || !IsSolid(other, bXy)) continue;
                    
                    result.DetectedCollision = true;
                    if (options.GenerateSelfCollisionObject)
                    {
                        if (list1 == null) list1 = new List<CustomContactPoint2D>();
                        // Texture mode keeps only the first contact point.
                        if ((collider.Mode != PixelColliderMode.Texture || list1.Count == 0))
                            list1.Add(GenerateContactPoint(collider, dp_x, dp_y, options.OtherAccuracy));
                    }
                    if (options.GenerateOtherCollisionObject)
                    {
                        if (list2 == null) list2 = new List<CustomContactPoint2D>();
                        list2.Add(GenerateContactPoint(other, bXy));
                    }
                    // Texture mode, or a call that only asks whether a hit exists, stops at the
                    // first hit.
                    if (collider.Mode == PixelColliderMode.Texture || (!options.GenerateOtherCollisionObject && !options.GenerateSelfCollisionObject))
                    {
                        done = true;
                        break;
                    }
                }
            }

            if (list1 != null) result.SelfContactPoints = list1.ToArray();
            if (list2 != null) result.OtherContactPoints = list2.ToArray();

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
            var rect = Rect.MinMaxRect(-bounds.size.x * 100f, -bounds.size.y * 100f, bounds.size.x * 100f, bounds.size.y * 100f);
            return rect;
        }
    }

}
