/*
 * Places a contact on the face of a BoxCollider2D nearest to a world position. The position is
 * brought into the box's local frame and centred on the box offset. The face is chosen by
 * comparing the local coordinates after each is divided by the box size. The point is then clamped
 * onto that face, and the face's outward direction is returned in world space. Collider2DHandler
 * calls this for each overlapping sample that hits a box.
 */
using UnityEngine;

namespace Evvivio.CollisionHandler
{
    public sealed class BoxHandler : Collider2DHandler<BoxCollider2D, BoxHandler>
    {
        public BoxHandler()
        {
        }

        protected override CustomContactPoint2D GenerateContactPoint(BoxCollider2D owner, Vector2 position)
        {
            // InverseTransformPoint undoes position, rotation and scale. Subtracting the offset
            // centres the coordinates on the box itself rather than on the transform.
            var localPos = (Vector2)owner.transform.InverseTransformPoint(position) - owner.offset;
            var normalized = localPos;
            normalized.x /= owner.size.x;
            normalized.y /= owner.size.y;
            // Dividing by size makes wide and tall boxes comparable. For size (4,1) and local (1,
            // 0.4), the normalized value is (0.25, 0.4), so a vertical face is chosen even though
            // x is larger. Ties go to the y branch.
            var isX = Mathf.Abs(normalized.x) > Mathf.Abs(normalized.y);

            if (isX)
            {
                if (normalized.x < 0)
                {
                    // The point is projected onto the chosen face, keeping the other local
                    // coordinate; the offset taken off above is added back.
                    return new CustomContactPoint2D()
                    {
                        Normal = owner.transform.TransformDirection(Vector3.left),
                        Point = owner.transform.TransformPoint(new Vector3(-owner.size.x / 2, localPos.y, 0) + (Vector3)owner.offset)
                    };
                }

                return new CustomContactPoint2D()
                {
                    Normal = owner.transform.TransformDirection(Vector3.right),
                    Point = owner.transform.TransformPoint(new Vector3(owner.size.x / 2, localPos.y, 0) + (Vector3)owner.offset)
                };
            }
            else
            {
                // A point exactly on the horizontal centre line (normalized.y of 0) falls through
                // to the top face.
                if (normalized.y < 0)
                {
                    return new CustomContactPoint2D()
                    {
                        Normal = owner.transform.TransformDirection(Vector3.down),
                        Point = owner.transform.TransformPoint(new Vector3(localPos.x, -owner.size.y / 2, 0) + (Vector3)owner.offset)
                    };
                }

                return new CustomContactPoint2D()
                {
                    Normal = owner.transform.TransformDirection(Vector3.up),
                    Point = owner.transform.TransformPoint(new Vector3(localPos.x, owner.size.y / 2, 0) + (Vector3)owner.offset)
                };
            }
        }
    }
}
