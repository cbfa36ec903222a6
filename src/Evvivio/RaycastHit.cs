using UnityEngine;

namespace Evvivio {
  public struct RaycastHit {
    public float Distance {
      get;
      private set;
    }

    public Vector3 Point {
      get;
      private set;
    }

    public Collider2D Collider {
      get;
      private set;
    }

    public Vector3 Normal {
      get;
      private set;
    }

    /// <summary>
    /// The empty hit has zero distance and a null collider.
    /// </summary>
    public static RaycastHit Create() {
      return new RaycastHit();
    }

    public static RaycastHit Create(float distance, Vector3 point, Vector3 normal, Collider2D collider) {
      return new RaycastHit {
        Distance = distance,
        Point = point,
        Normal = normal,
        Collider = collider
      };
    }

    /// <summary>
    /// The normal is sampled from the evvivio collider at the hit point instead of taken from the
    /// physics engine.
    /// </summary>
    public static RaycastHit Create(float distance, Vector3 point, EvvivioCollider evvivioCollider, Collider2D collider) {
      return new RaycastHit {
        Distance = distance,
        Point = point,
        Collider = collider,
        Normal = evvivioCollider.GetNormalAt(point, NormalAccuracy.Normal)
      };
    }
  }
}
