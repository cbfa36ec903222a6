using System.Collections.Generic;
using UnityEngine;

namespace Evvivio.Core.NativeCollider {
  /// <summary>
  /// Keeps one PolygonCollider2D on the evvivio collider's object and writes each contour surface into
  /// it as a separate path.
  /// </summary>
  [System.Serializable]
  public class PolygonColliderGenerator : NativeCollider2DGenerator {
    [SerializeField]
    private PolygonCollider2D collider;
    public PolygonColliderGenerator(EvvivioCollider evvivioCollider) : base(evvivioCollider) { }

    protected override void SetPath(Vector2[] path, int index) {
      collider.SetPath(index, path);
    }

    /// <summary>
    /// Creates the collider lazily on first use, taking trigger and material from the evvivio collider;
    /// later calls only resize the path list.
    /// </summary>
    protected override void PrepareCollider(List<Contour.Surface> surfaces) {
      if (collider == null) {
        collider = evvivioCollider.gameObject.AddComponent<PolygonCollider2D>();
        collider.isTrigger = evvivioCollider.IsTrigger;
        collider.sharedMaterial = evvivioCollider.Material;
      }

      collider.pathCount = surfaces.Count;
    }

    /// <summary>
    /// With destroy false every other Collider2D on the object is removed and this generator's own
    /// collider stays; with destroy true all of them go. As in the base, the editor removes them at
    /// once, since it does not allow Destroy outside play mode.
    /// </summary>
    public override void RemoveColliders(bool destroy) {
      foreach (var c in evvivioCollider.GetComponents<Collider2D>()) {
        if (c != collider || destroy) {
          if (Application.isEditor) {
            Object.DestroyImmediate(c);
          } else {
            Object.Destroy(c);
          }
        }
      }
    }
  }
}
