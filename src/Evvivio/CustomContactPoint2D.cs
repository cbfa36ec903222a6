/*
 * A mutable pair of world-space position and surface normal for one contact.
 */
using UnityEngine;

namespace Evvivio {
    public class CustomContactPoint2D {
        public Vector2 Normal;
        public Vector2 Point;
    }
}
