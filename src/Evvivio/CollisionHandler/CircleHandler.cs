/*
 * Takes the direction from the circle's transform position toward the query position as the
 * normal, and places the contact at that direction times the radius; offset and scale are not
 * applied.
 */
using UnityEngine;

namespace Evvivio.CollisionHandler
{
    public sealed class CircleHandler : Collider2DHandler<CircleCollider2D, CircleHandler>
    {
        public CircleHandler()
        {
        }

        protected override CustomContactPoint2D GenerateContactPoint(CircleCollider2D owner, Vector2 position)
        {
            var normal = (new Vector3(position.x, position.y) - owner.transform.position).normalized;
            position = owner.transform.position + normal * owner.radius;
            return new CustomContactPoint2D() { Normal = normal, Point = position };
        }
    }
}
