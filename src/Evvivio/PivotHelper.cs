/*
 * Turns PivotMode flags into a pivot between 0 and 1 on each axis, centred by default. Top takes
 * precedence over Bottom and Left over Right, and Custom uses the given pivot. With a size of
 * 64×32, Top|Left gives (0,32) in pixels.
 */
using UnityEngine;

namespace Evvivio {
  public static class PivotHelper {
    public static Vector2 GetPivot(PivotMode mode, Vector2 customPivot) {
      Vector2 pivot = new Vector2(.5f, .5f);

      if (mode != PivotMode.Custom) {
        if ((mode & PivotMode.Top) != 0) {
          pivot.y = 1;
        } else if ((mode & PivotMode.Bottom) != 0) {
          pivot.y = 0;
        }
        if ((mode & PivotMode.Left) != 0) {
          pivot.x = 0;
        } else if ((mode & PivotMode.Right) != 0) {
          pivot.x = 1;
        }
      } else {
        pivot = customPivot;
      }

      return pivot;
    }

    public static Vector2 GetPivotInPixels(Vector2 sizeInPixels, PivotMode mode, Vector2 customPivot) {
      Vector2 pivot = GetPivot(mode, customPivot);
      pivot.x *= sizeInPixels.x;
      pivot.y *= sizeInPixels.y;
      return pivot;
    }
  }
}
