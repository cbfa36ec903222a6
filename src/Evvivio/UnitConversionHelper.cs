/*
 * Converts positions between world, local and pixel space. World and local conversions use the
 * transform, so its position, rotation and scale all apply. Pixel space is local space scaled by
 * pixels per unit, optionally shifted so that the local origin lands on a given pixel. Conversions
 * into pixel space zero z, while conversions out of it keep whatever z they are given.
 */
using UnityEngine;

namespace Evvivio {
  public static class UnitConversionHelper {

    #region Converting: World -> Local/PixelSpace
    public static Vector3 WorldToLocalSpace(Transform transform, Vector3 worldPosition) {
      return transform.InverseTransformPoint(worldPosition);
    }

    /// <summary>
    /// The transform's inverse is applied before scaling, so scaling or rotating the object changes
    /// the resulting pixel.
    /// </summary>
    public static Vector3 WorldToPixelSpace(Transform transform, Vector3 worldPosition, float pixelPerUnityUnit) {
      return LocalToPixelSpace(transform.InverseTransformPoint(worldPosition), pixelPerUnityUnit);
    }

    public static Vector3 WorldToPixelSpace(Transform transform, Vector3 worldPosition, int pixelsToCenterX, int pixelsToCenterY, float pixelPerUnityUnit) {
      return LocalToPixelSpace(transform.InverseTransformPoint(worldPosition), pixelsToCenterX, pixelsToCenterY, pixelPerUnityUnit);
    }
    #endregion

    #region Converting: Local <-> World-/PixelSpace
    public static Vector3 LocalToWorldSpace(Transform transform, Vector3 localPosition) {
      return transform.TransformPoint(localPosition);
    }

    public static Vector3 LocalToPixelSpace(Vector3 localPosition, float pixelPerUnityUnit) {
      Vector3 pixelPosition = localPosition * pixelPerUnityUnit;
      // Pixel space is 2D: local (1.5, -0.2, 3) at 100 pixels per unit gives (150, -20, 0).
      pixelPosition.z = 0;
      return pixelPosition;
    }

    public static Vector3 LocalToPixelSpace(Vector3 localPosition, int pixelsToCenterX, int pixelsToCenterY, float pixelPerUnityUnit) {
      Vector3 pixelPosition = localPosition * pixelPerUnityUnit;
      // With a centre of (64, 32) and 100 pixels per unit, local (0.5, 0) maps to pixel (114, 32).
      pixelPosition.x += pixelsToCenterX;
      pixelPosition.y += pixelsToCenterY;
      pixelPosition.z = 0;
      return pixelPosition;
    }

    #endregion

    #region Converting: Pixel -> Local/WorldSpace
    public static Vector3 PixelToLocalSpace(Vector3 pixelPosition, float pixelPerUnityUnit) {
      // A pixelPerUnityUnit of zero yields infinite or NaN components.
      return pixelPosition / pixelPerUnityUnit;
    }

    public static Vector3 PixelToLocalSpace(Vector3 pixelPosition, int pixelsToCenterX, int pixelsToCenterY, float pixelPerUnityUnit) {
      // This is the inverse of the offset conversion: (114, 32) with centre (64, 32) and 100
      // pixels per unit returns (0.5, 0).
      pixelPosition.x -= pixelsToCenterX;
      pixelPosition.y -= pixelsToCenterY;
      return pixelPosition / pixelPerUnityUnit;
    }

    public static Vector3 PixelToWorldSpace(Transform transform, Vector3 pixelPosition, int pixelsToCenterX, int pixelsToCenterY, float pixelPerUnityUnit) {
      return LocalToWorldSpace(transform, PixelToLocalSpace(pixelPosition, pixelsToCenterX, pixelsToCenterY, pixelPerUnityUnit));
    }

    public static Vector3 PixelToWorldSpace(Transform transform, Vector3 pixelPosition, float pixelPerUnityUnit) {
      return LocalToWorldSpace(transform, PixelToLocalSpace(pixelPosition, pixelPerUnityUnit));
    }
    #endregion
  }
}
