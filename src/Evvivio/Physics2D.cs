using System;
using Evvivio;
using UnityEngine;

namespace Evvivio {
  public static class Physics2D {
    /// <summary>
    /// Chooses the hit whose point is nearest the ray origin rather than trusting the order of the
    /// hit list.
    /// </summary>
    public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask = Int32.MaxValue) {
      var hits = RaycastAll(ray, distance, layerMask);

      if (hits.Length == 0) {
        // A miss still assigns hit, since the out parameter requires it.
        hit = RaycastHit.Create();
        return false;
      }

      int smallestIndex = 0;
      float smallestDistance = float.MaxValue;

      for (int i = 0; i < hits.Length; i++) {
        float dist = (hits[i].Point - ray.origin).sqrMagnitude;
        if (dist < smallestDistance) {
          smallestDistance = dist;
          smallestIndex = i;
        }
      }

      hit = hits[smallestIndex];

      return true;
    }

    /// <summary>
    /// Proxy colliders are recognised by the name "Evvivio.ProxyCollider" with a CustomCollider on the
    /// parent; renaming either breaks the match.
    /// </summary>
    public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask = Int32.MaxValue) {
      var unityHits = UnityEngine.Physics2D.RaycastAll(ray.origin, ray.direction, distance, layerMask);
      if (unityHits.Length == 0) {
        return new RaycastHit[0];
      }

      var result = new RaycastHit[unityHits.Length];
      int resultCount = 0;
      for (int i = 0; i < unityHits.Length; i++) {
        var unityHit = unityHits[i];

        RaycastHit hit;
        CustomCollider customCollider = null;

        // If the hit collider was a evvivio proxy collider, build a fitting RaycastHit
        if (unityHit.collider.name == "Evvivio.ProxyCollider" && unityHit.transform.parent
            && (customCollider = unityHit.transform.parent.GetComponent<CustomCollider>())) {
          // A proxy hit that the custom collider's own raycast rejects is dropped from the
          // results.
          if (!customCollider.Raycast(ray, out hit, distance)) {
            continue;
          }
        } else {// otherwise just copy the information
          hit = RaycastHit.Create(Vector3.Distance(unityHit.point, ray.origin), unityHit.point, unityHit.normal, unityHit.collider);
        }

        result[resultCount++] = hit;
      }

      // Shrinks the array to the hits actually kept after rejections.
      Array.Resize(ref result, resultCount);

      return result;
    }
  }
}
