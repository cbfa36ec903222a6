/*
 * Tests two EvvivioColliders pixel against pixel. Both pixel squares are placed on a grid centred
 * on the first collider, and each cell in their overlap is sampled in both textures against each
 * collider's threshold. A hit requires both samples to pass, and each hit yields contact points
 * through BaseHandler.GenerateContactPoint. These feed FinalizeCollisionResult. Unlike
 * Collider2DHandler, the other side keeps fractional coordinates, and early exit needs both
 * colliders in Texture mode.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evvivio.CollisionHandler
{
    public class PixelHandler : BaseHandler<PixelHandler>
    {
        public PixelHandler()
        {
        }

        public GenerateCollisionResult GenerateCollisionResult(EvvivioCollider collider, EvvivioCollider other, GenerateCollisionOptions options)
        {
            // The transform offset in pixels at 100 per world unit, which also shifts the other
            // square before the two are intersected.
            var pixelOffset = (other.transform.position - collider.transform.position) * 100;
            var rect = GetRect(collider);
            var otherRect = GetRect(other);
            otherRect.x += pixelOffset.x;
            otherRect.y += pixelOffset.y;
            // The intersection of the two squares bounds the scan. Example: squares of Diameter 64
            // whose transforms are 0.4 units apart on x overlap from 8 to 32.
            var top = Mathf.RoundToInt(Mathf.Max(rect.yMin, otherRect.yMin));
            var bottom = Mathf.RoundToInt(Mathf.Min(rect.yMax, otherRect.yMax));
            var left = Mathf.RoundToInt(Mathf.Max(rect.xMin, otherRect.xMin));
            var right = Mathf.RoundToInt(Mathf.Min(rect.xMax, otherRect.xMax));
            return DetectCollisions(ref options, collider, other, pixelOffset, top, bottom, left, right);
        }

        protected GenerateCollisionResult DetectCollisions(ref GenerateCollisionOptions options, EvvivioCollider collider, EvvivioCollider other,
            Vector3 pixelOffset, int top, int bottom, int left, int right)
        {
            var result = new GenerateCollisionResult();
            List<CustomContactPoint2D> selfContactPoints = null;
            List<CustomContactPoint2D> otherContactPoints = null;
            var done = false;

            for (var y = top; y < bottom && !done; y++)
            {
                for (var x = left; x < right; x++)
                {
                    var selfX = x;
                    var selfY = y;
                    selfX += collider.Diameter / 2;
                    selfY += collider.Diameter / 2;

                    // Kept as float, so any sub-pixel offset between the transforms reaches the
                    // other collider's sampling.
                    float otherX = x - pixelOffset.x;
                    float otherY = y - pixelOffset.y;

                    // Moves into the other texture's corner-based pixel space.
                    otherX += other.Diameter / 2;
                    otherY += other.Diameter / 2;

                    var selfPass = collider.GetRotatedPixel(selfX, selfY, false) >= collider.IsoValueThreshold;
                    // The bounds test runs first, so the other collider is sampled only for
                    // coordinates inside its square.
                    var otherPass = otherX >= 0 && otherY >= 0 && otherX < other.Diameter && otherY < other.Diameter && 
                                    !(other.GetRotatedPixel(otherX, otherY, true) < other.IsoValueThreshold);

                    if (selfPass && otherPass)
                    {
                        result.DetectedCollision = true;
                        if (options.GenerateSelfCollisionObject)
                        {
                            if (selfContactPoints == null) selfContactPoints = new List<CustomContactPoint2D>();
                            // In Texture mode each side keeps only its first contact.
                            if (collider.Mode != PixelColliderMode.Texture || selfContactPoints.Count == 0)
                                selfContactPoints.Add(GenerateContactPoint(collider, selfX, selfY, options.OtherAccuracy));
                        }

                        if (options.GenerateOtherCollisionObject)
                        {
                            if (otherContactPoints == null) otherContactPoints = new List<CustomContactPoint2D>();
                            if (other.Mode != PixelColliderMode.Texture || otherContactPoints.Count == 0)
                                otherContactPoints.Add(GenerateContactPoint(other, otherX, otherY, options.SelfAccuracy));
                        }

                        // Scanning continues while either collider is not in Texture mode. For
                        // example, when self is Texture and other is not, every other-side contact
                        // is still collected.
                        if ((collider.Mode == PixelColliderMode.Texture && other.Mode == PixelColliderMode.Texture) ||
                            (!options.GenerateOtherCollisionObject && !options.GenerateSelfCollisionObject))
                        {
                            done = true;
                            break;
                        }
                    }
                }
            }

            if (selfContactPoints != null) result.SelfContactPoints = selfContactPoints.ToArray();
            if (otherContactPoints != null) result.OtherContactPoints = otherContactPoints.ToArray();

            // A missing Rigidbody2D counts as zero velocity.
            FinalizeCollisionResult(result, collider.GetComponent<Rigidbody2D>(), other.GetComponent<Rigidbody2D>());

            return result;
        }
    }

}
