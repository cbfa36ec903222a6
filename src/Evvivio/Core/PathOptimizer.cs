/*
 * Simplifies and smooths closed polygon outlines given as point lists, where the last point
 * connects back to the first. OptimizePath drops points that barely change direction, and
 * SmoothPath pulls gentle corners toward their neighbours while keeping border points fixed. Both
 * measure direction with GetAngle, in degrees, and compare turns with GetAngleDifference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evvivio.Core {
  public class PathOptimizer {
    public static List<Vector2> OptimizePath(List<Vector2> path, float angleThreshold) {
      if (path.Count == 0) {
        return new List<Vector2>();
      }

      var optimized = new List<Vector2>();
      optimized.Add(path[0]);
      // Running to Count makes the last step use path[0] as p, so the final point is also tested
      // against the wrap-around edge.
      for (int i = 1; i < path.Count + 1; i++) {
        Vector2 p = path[i % path.Count];
        Vector2 a = optimized[optimized.Count - 1];
        Vector2 b = path[i == 0 ? path.Count - 1 : (i - 1) % path.Count];

        float angle1 = GetAngle(b, p);
        float angle2 = GetAngle(a, p);

        // Keeps b when the line from the last kept point to p bends away from b→p. For
        // (0,0),(1,0),(2,0),(2,1) with threshold 10, (1,0) is dropped, and (2,0) is kept because
        // 90° against 26.6° is 63.4°.
        float angleDiff = Math.Abs(GetAngleDifference(angle1, angle2));
        if (angleDiff > angleThreshold) {
          optimized.Add(b);
        }
      }

      return optimized;
    }

    public static List<Vector2> SmoothPath(List<Vector2> path, float angleThreshold, float width, float height) {
      if (path.Count == 0) {
        return new List<Vector2>();
      }

      List<Vector2> result = new List<Vector2>();

      for (int i = 0; i < path.Count; i++) {
        var p = path[i];

        // only smooth non border points
        if (p.x != -0.5f && p.y != -0.5f && p.x != width - 0.5f && p.y != height - 0.5f) {

          var prev = path[i == 0 ? path.Count - 1 : i - 1];
          var next = path[i == path.Count - 1 ? 0 : i + 1];

          float prevAngle = GetAngle(prev, p);
          float nextAngle = GetAngle(p, next);
          float angleDiff = Math.Abs(GetAngleDifference(prevAngle, nextAngle));

          if (angleDiff < angleThreshold) {
            var middle = new Vector2(prev.x + (next.x - prev.x) / 2f, prev.y + (next.y - prev.y) / 2f);

            // Neighbours are read from path rather than from result, so earlier smoothing does not
            // feed into later points. A 45° turn moves the point halfway to the midpoint, and a 0°
            // turn leaves it unchanged.
            p = Vector2.Lerp(p, middle, angleDiff / 90f);
          }
        }

        result.Add(p);
      }

      return result;
    }

    #region Private methods
    private static float GetAngle(Vector2 a, Vector2 b) {
      return (float)Math.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg;
    }
    private static float GetAngleDifference(float a, float b) {
      // Returns the shorter arc between the two angles, signed: a=10 and b=350 give left 20 and
      // right 340, so the result is -20.
      float left = b <= a ? a - b : (360 - b + a);
      float right = b >= a ? b - a : (b + 360 - a);

      return right < left ? right : -left;
    }
    #endregion
  }
}
