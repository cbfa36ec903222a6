/*
 * Holds a grid of collision bytes, one per pixel, taken from a texture through PixelColliderCache
 * or set directly. It answers pixel queries against that grid: raycasts, surface normals, sampling
 * under rotation, and pairwise collisions through a handler chosen by the other collider's type.
 * The grid may start as a shared array. PrepareEditing copies it before the first write and marks
 * it dirty, and FixedUpdate then rebuilds the Unity edge or polygon colliders through the
 * generator that CreateCollider made. FixedUpdate also caches the inverse rotation that
 * GetRotatedPixel relies on. storedPixels is the serialized copy; in the editor shared bytes are
 * not stored, and Awake rebuilds them from the texture.
 */
using System;
using System.Collections.Generic;
using Evvivio.CollisionHandler;
using Evvivio.Core.NativeCollider;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Evvivio {
	public class EvvivioCollider : CustomCollider, IPixelContainer<byte> {
		/// <summary>
		/// Serialized bytes that Awake loads into pixels; an empty array here makes Awake rebuild
		/// from the texture instead.
		/// </summary>
		[SerializeField]
		private byte[] storedPixels;
		/// <summary>
		/// Working grid stored in rows and read at x + y * width; it can be the array handed to
		/// SetPixels or returned by PixelColliderCache, so writes go through PrepareEditing, which
		/// copies it first.
		/// </summary>
		private byte[] pixels;
		[SerializeField]
		private int width;
		[SerializeField]
		private int height;
		/// <summary>
		/// Ceiling of the image diagonal, used as the side of the square frame that GetRotatedPixel
		/// samples in; a 30 by 40 grid gives 50.
		/// </summary>
		[SerializeField]
		private int diameter;

		[SerializeField]
		public Texture2D texture;

		[SerializeField]
		private float pixelsPerUnit = 100;

		[SerializeField]
		private Vector2 pivot = new Vector2(0.5f, 0.5f);

		[SerializeField]
		private PivotMode pivotMode;

		/// <summary>
		/// Inverse of the rotation last seen by Awake or FixedUpdate; GetRotatedPixel uses it to
		/// map a rotated sample back into the unrotated grid.
		/// </summary>
		private Quaternion invRotation;
		/// <summary>
		/// Set by PrepareEditing, so FixedUpdate rebuilds the Unity colliders once per physics step
		/// no matter how many pixels changed.
		/// </summary>
		private bool isDirty;
		private Quaternion lastRotation;
		/// <summary>
		/// True until pixels is copied for editing; UpdateNativeCollider reloads from the texture
		/// only while this holds.
		/// </summary>
		private bool pixelsAreShared = true;
		private NativeCollider2DGenerator colliderGenerator;

		public PixelColliderMode Mode = PixelColliderMode.ReportAll;
		/// <summary>
		/// A pixel is solid when its byte is at least this value; at 1 any non-zero byte counts,
		/// and at 0 every pixel would be solid.
		/// </summary>
		public byte IsoValueThreshold = 1;
		public bool ShareCollisionPixelsUntilDirty = true;

		public ColliderType ColliderType = ColliderType.PolygonCollider2D;
		public NativeColliderGenerationSettings ColliderGenerationSettings =
			new NativeColliderGenerationSettings();
		public float PixelsPerUnit {
			get { return pixelsPerUnit; }
			set { pixelsPerUnit = value; }
		}

		/// <summary>
		/// Changing the pivot or pivot mode rebuilds the native collider; an equal value returns
		/// early, so no rebuild happens.
		/// </summary>
		public Vector2 Pivot {
			get { return pivot; }
			set {
				if (pivot == value) {
					return;
				}
				pivot = value;
				UpdateNativeCollider();
			}
		}

		public PivotMode PivotMode {
			get { return pivotMode; }
			set {
				if (pivotMode == value) {
					return;
				}
				pivotMode = value;
				UpdateNativeCollider();
			}
		}

		/// <summary>
		/// Null empties the grid to 0 by 0, while another texture reloads its pixels; SetPixels
		/// clears the texture field, so the field is assigned after either branch.
		/// </summary>
		public Texture2D Texture
		{
			get { return texture; }
			set
			{
				if (value == texture)
				{
					return;
				}
				if (value == null)
				{
					SetPixels(new byte[0], 0, 0);
				}
				else
				{
					SetupFromTexture(value);
				}
				texture = value;
			}
		}

		public byte[] Pixels
		{
			get { return pixels; }
		}

		public int Width
		{
			get { return width; }
		}

		public int Height
		{
			get { return height; }
		}

		public int Diameter
		{
			get { return diameter; }
		}

		public Vector3 GetPixelPosition(Vector3 worldPosition)
		{
			// The pivot from PivotMode and Pivot is cast to int, dropping any fractional pixel,
			// before the point is converted.
			var pivotPosition = PivotHelper.GetPivotInPixels(
				new Vector2(Width, Height), PivotMode, Pivot);
			return UnitConversionHelper.WorldToPixelSpace(
				transform, worldPosition, (int)pivotPosition.x, (int)pivotPosition.y, PixelsPerUnit);
		}

		public Vector3 GetWorldPosition(Vector3 pixelPosition)
		{
			var pivotPosition = PivotHelper.GetPivotInPixels(
				new Vector2(Width, Height), PivotMode, Pivot);
			return UnitConversionHelper.PixelToWorldSpace(
				transform, pixelPosition, (int)pivotPosition.x, (int)pivotPosition.y, PixelsPerUnit);
		}

		/// <summary>
		/// Colour pixels are reduced to collision bytes by PixelColliderCache, then the byte
		/// overload replaces the grid.
		/// </summary>
		public void SetPixels(Color32[] colorPixels, int width, int height) {
			var pixels = PixelColliderCache.ExtractCollisionPixels(colorPixels);
			SetPixels(pixels, width, height);
		}

		/// <summary>
		/// Keeps the given array itself, not a copy, and detaches any texture. boundsRadius is half
		/// the diagonal in world units: 300 by 400 pixels at 100 per unit gives 500 / 200 = 2.5.
		/// </summary>
		public void SetPixels(byte[] pixels, int width, int height) {
			texture = null;
			this.pixels = storedPixels = pixels;
			this.width = width;
			this.height = height;
			isDirty = false;
			diameter = Mathf.CeilToInt(Mathf.Sqrt(width * width + height * height));
			boundsRadius = Mathf.Sqrt(width * width + height * height) / (PixelsPerUnit * 2);
			CreateCollider();
		}
		
		/// <summary>
		/// Shared mode takes the bytes PixelColliderCache holds for this texture; otherwise they
		/// are extracted from a fresh GetPixels32 copy. SetPixels nulls texture, so it is set again
		/// right after.
		/// </summary>
		private void SetupFromTexture(Texture2D texture) {
			pixelsAreShared = ShareCollisionPixelsUntilDirty;
			if(pixelsAreShared) {
				pixels = storedPixels = PixelColliderCache.GetOriginalTextureToCollisionPixels(texture);
			}
			else {
				pixels = storedPixels = PixelColliderCache.ExtractCollisionPixels(texture.GetPixels32());
			}
			SetPixels(pixels, texture.width, texture.height);
			this.texture = texture;
			
			// The editor leaves shared bytes out of the serialized field; Awake sees the empty
			// array and rebuilds from the texture.
			if(pixelsAreShared && Application.isEditor) {
				storedPixels = new byte[0];
			}
		}

		/// <summary>
		/// Dispatches on the other collider's runtime type to the circle, box or pixel handler;
		/// anything else gets an empty GenerateCollisionResult.
		/// </summary>
		public override GenerateCollisionResult GenerateCollision(Component otherCollider,
			GenerateCollisionOptions options = default(GenerateCollisionOptions)) {
			if (otherCollider is CircleCollider2D)
			{
				return
					CollisionHandler.BaseHandler<
						CollisionHandler.CircleHandler>.Instance.GenerateCollisionResult(this,
							(CircleCollider2D)otherCollider, options);
			}
			if (otherCollider is BoxCollider2D)
			{
				return
					CollisionHandler.BaseHandler<
						CollisionHandler.BoxHandler>.Instance.GenerateCollisionResult(this,
							(BoxCollider2D)otherCollider, options);
			}
			// A EvvivioCollider that uses Unity's own collider is not handled here and falls through
			// to an empty result.
			if (otherCollider is EvvivioCollider && !((EvvivioCollider)otherCollider).useNativeUnityCollider)
			{
				return
					CollisionHandler.BaseHandler<
						CollisionHandler.PixelHandler>.Instance.GenerateCollisionResult(this, (EvvivioCollider)otherCollider, options);
			}
			return new GenerateCollisionResult();
		}

		/// <summary>
		/// Rounds the position to a pixel measured from the image centre, then sums unit directions
		/// toward every empty neighbour within the radius, each weighted by distance / radius, so
		/// the normal points from solid toward empty. With radius 1 and only the pixel to the right
		/// empty, the sum is (1, 0) and the world direction of local +x is returned. Diagonal
		/// neighbours weigh about 1.41.
		/// </summary>
		public Vector2 GetNormalAt(Vector2 position, NormalAccuracy accuracy) {
			var localPos = (Vector2) UnitConversionHelper.WorldToPixelSpace(transform, position,
				Width / 2,
				Height / 2, PixelsPerUnit);
			var normal = new Vector2();
			int ox = Mathf.RoundToInt(localPos.x), oy = Mathf.RoundToInt(localPos.y);
			localPos.x = ox;
			localPos.y = oy;

			// The accuracy value is the half-size of the scanned square, so radius r visits (2r +
			// 1)^2 - 1 neighbours; 0 yields no normal.
			int radius = (int) accuracy;
			if(radius == 0) {
				return Vector2.zero;
			}
			for (int x = ox - radius; x <= ox + radius; x++) {
				for (int y = oy - radius; y <= oy + radius; y++) {
					var p = new Vector2(x, y);
					if (p == localPos) {
						continue;
					}
					// Pixels outside the grid count as empty, so solid pixels on the image border
					// get an outward normal.
					if (p.x < 0 || p.x >= Width || p.y < 0 || p.y >= Height ||
					    pixels[(int) p.x + (int) p.y * Width] < IsoValueThreshold) {
						float distance = Vector2.Distance(p, localPos);
						var fac = distance/radius;
						normal += (p - localPos).normalized * fac;
					}
				}
			}
			
			// When every neighbour is solid, or empty ones sit symmetrically and cancel, there is
			// no direction to return.
			if (normal.sqrMagnitude <= float.Epsilon) {
				return Vector2.zero;
			}
			return transform.TransformDirection(normal.normalized);
		}
		
		/**
		 * Raycast
		 */
		public override bool Raycast(Ray ray, out RaycastHit hit, float distance) {
			// Converts both ray ends to pixel space about the pivot, clips the segment to the
			// grid, and walks it pixel by pixel. A hit reports the distance from the ray origin to
			// the hit pixel's world position, with a normal sampled there.
			var pivot = PivotHelper.GetPivotInPixels(new Vector2(Width, Height), PivotMode, Pivot);
			var start =
				(Vector2) UnitConversionHelper.WorldToPixelSpace(
					transform, ray.origin, (int) pivot.x, (int) pivot.y, PixelsPerUnit);
			var to = (Vector2)UnitConversionHelper.WorldToPixelSpace(transform, ray.origin + ray.direction * distance, (int)pivot.x, (int)pivot.y, PixelsPerUnit);
			Rect rect = new Rect(0,0, Width, Height);
			// When Clip returns false the segment lies outside the grid and the ray misses.
			if (LineClipper.Clip (ref start, ref to, rect)) {
				var x0 = (int) start.x;
				var y0 = (int) start.y;
				// x0 and y0 are passed by ref and come back holding the first solid pixel on the
				// line.
				var hasHit = Raycast(ref x0, ref y0, (int)to.x, (int)to.y);
				if (hasHit) {
					var hitPos = UnitConversionHelper.PixelToWorldSpace(transform, new Vector3(x0, y0), (int) pivot.x, (int) pivot.y, PixelsPerUnit);
					// GetNormalAt reads around the image centre, so it is handed the hit pixel's
					// position in that frame.
					var normalPos = UnitConversionHelper.PixelToWorldSpace(transform, new Vector3(x0, y0), Width / 2, Height / 2, PixelsPerUnit);
					hit = RaycastHit.Create(Vector3.Distance(ray.origin, hitPos), hitPos, GetNormalAt(normalPos, NormalAccuracy.Normal), proxyCollider);
					return true;
				}
			}
			hit = RaycastHit.Create();
			return false;
		}
		
		public void SetPixel(int pixelX, int pixelY, byte value)
		{
			// PrepareEditing runs before the write so a shared array is copied first, and the
			// colliders are rebuilt in the next FixedUpdate.
			PrepareEditing();
			pixels[pixelX + pixelY * Width] = value;
		}

		public byte GetPixel(int pixelX, int pixelY) {
			return pixels[pixelX + pixelY * Width];
		}

		/// <summary>
		/// Only the first call copies the grid; every call marks the collider dirty.
		/// </summary>
		public void PrepareEditing() {
			if (pixelsAreShared) {
				pixelsAreShared = false;
				var ownPixels = new byte[pixels.Length];
				pixels.CopyTo(ownPixels, 0);
				pixels = ownPixels;
			}
			isDirty = true;
		}
		/**
		 * Returns the pixel of this collider after being rotated. 
		 * If outline is true, only the outline pixel is returned.
		 * pixelX, pixelY should be in pixel space
		 */
		public byte GetRotatedPixel(float pixelX, float pixelY, bool outline) {
			return outline ? GetRotatedOutlinePixel(pixelX, pixelY) : GetRotatedPixel(pixelX, pixelY);
		}
		
		/// <summary>
		/// Input is in a diameter-wide square centred on the object. Centring, rotating back and
		/// shifting by half the size lands in the grid. With diameter 50, a 30 by 40 grid and no
		/// rotation, (25, 25) becomes (0, 0) and then (15, 20), the image centre. Points outside
		/// the grid read 0.
		/// </summary>
		public byte GetRotatedPixel(float pixelX, float pixelY) {
			Vector2 v = new Vector2(pixelX - diameter/2.0f, pixelY - diameter/2.0f);
			v = (Vector2)(invRotation*v) + new Vector2(Width/2.0f, Height/2.0f);
			int x = Mathf.RoundToInt(v.x), y = Mathf.RoundToInt(v.y);
			
			return GetRotatedPixelSafe(x,y);
		}
		
		/// <summary>
		/// Returns the pixel only if it is solid and at least one of its four direct neighbours is
		/// empty or outside the grid; otherwise 0.
		/// </summary>
		public byte GetRotatedOutlinePixel(float pixelX, float pixelY) {
			Vector2 v = new Vector2(pixelX - diameter/2.0f, pixelY - diameter/2.0f);
			v = (Vector2)(invRotation*v) + new Vector2(Width/2.0f, Height/2.0f);
			int x = Mathf.RoundToInt(v.x), y = Mathf.RoundToInt(v.y);
			byte result = GetRotatedPixelSafe(x,y);
			return (result >= IsoValueThreshold && 
				(GetRotatedPixelSafe(x+1,y) < IsoValueThreshold ||
			   	GetRotatedPixelSafe(x-1,y) < IsoValueThreshold ||
				GetRotatedPixelSafe(x,y+1) < IsoValueThreshold ||
				GetRotatedPixelSafe(x,y-1) < IsoValueThreshold)) ? result : (byte)0;
		}


		/// <summary>
		/// Inverting only when the rotation changes avoids an inverse every step, and collider
		/// regeneration is batched here after edits.
		/// </summary>
		protected override void FixedUpdate() {
			base.FixedUpdate();
			if (transform.rotation != lastRotation) {
				lastRotation = transform.rotation;
				invRotation = Quaternion.Inverse(lastRotation);
			}
			if (isDirty) {
				if (colliderGenerator != null) {
					colliderGenerator.Generate();
				}
				isDirty = false;
			}
		}

		/// <summary>
		/// Rebuilds from the texture when the editor skipped storing shared bytes; otherwise uses
		/// the serialized bytes.
		/// </summary>
		private void Awake() {
			lastRotation = transform.rotation;
			invRotation = Quaternion.Inverse(lastRotation);
			if(texture != null && ShareCollisionPixelsUntilDirty && storedPixels.Length == 0) {
				SetupFromTexture(texture);
			} else {
				pixels = storedPixels;
			}
		}

		/// <summary>
		/// Clearing the generator means FixedUpdate regenerates nothing until CreateCollider runs
		/// again.
		/// </summary>
		protected void OnDisable() {
			if (colliderGenerator != null) {
				colliderGenerator.RemoveColliders(true);
			}
			colliderGenerator = null;
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			if (colliderGenerator != null)
			{
				colliderGenerator.RemoveColliders(true);
			}
			colliderGenerator = null;
		}

		/// <summary>
		/// The Bounds type uses the base collider; otherwise proxy data and the old generator's
		/// colliders are removed and a new edge or polygon generator is bound to this collider.
		/// </summary>
		protected override void CreateCollider()
		{
			if (ColliderType == ColliderType.Bounds)
			{
				base.CreateCollider();
				return;
			}
			DestroyProxyData();
			if (colliderGenerator != null)
			{
				colliderGenerator.RemoveColliders(true);
			}
			if (ColliderType == ColliderType.EdgeCollider)
			{
				colliderGenerator = new EdgeColliderGenerator(this);
			}
			else
			{
				colliderGenerator = new PolygonColliderGenerator(this);
			}
		}

		/// <summary>
		/// Only pixels still shared with the texture are read from it again, so edits are kept.
		/// </summary>
		public void UpdateNativeCollider() {
			// Otherwise the current grid, edits included, is kept and only the collider is
			// rebuilt.
			if (texture != null && pixelsAreShared) {
				SetupFromTexture(texture);
			} else {
				CreateCollider();			
			}
		}

		/// <summary>
		/// Bresenham line walk over all octants that tests every pixel from start to end inclusive.
		/// Tracing (0,0) to (3,1): dx 3, dy -1 and err 2 visit (0,0), (1,0), (2,1), (3,1).
		/// </summary>
		private bool Raycast(ref int x0, ref int y0, int x1, int y1) {
			var dx = Math.Abs(x1 - x0);
			var sx = x0 < x1 ? 1 : -1;
			var dy = -Math.Abs(y1 - y0);
			var sy = y0 < y1 ? 1 : -1;
			var err = dx + dy;
			while (true) {
				if (x0 >= 0 && y0 >= 0 && x0 < Width && y0 < Height && 
					pixels[x0 + y0 * Width] >= IsoValueThreshold) {
					return true;
				}
				if (x0 == x1 && y0 == y1) {
					break;
				}
				var e2 = 2 * err;
				if (e2 > dy) {
					err += dy;
					x0 += sx;
				}
				if (e2 < dx) {
					err += dx;
					y0 += sy;
				}
			}
			return false;
		}

		/// <summary>
		/// Coordinates outside the grid read 0, which counts as empty for any threshold above 0.
		/// </summary>
		private byte GetRotatedPixelSafe(int x, int y) {
			if (x < 0 || y < 0 || x >= Width || y >= Height)
				return 0;
			return pixels[x + y * Width];
		}
	}
}
