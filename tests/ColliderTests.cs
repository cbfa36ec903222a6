using System;
using System.Linq;
using Evvivio;
using Evvivio.Shapes;
using StandIn;
using UnityEngine;
using Xunit;
using RaycastHit = Evvivio.RaycastHit;

public class ColliderTests {
	/// <summary>
	/// A 20x20 texture with a solid 10x10 square in its middle, or two 3x4 rectangles side by side.
	/// </summary>
	private static Texture2D Squares(bool two = false) {
		var texture = new Texture2D(20, 20);
		var pixels = new Color32[400];
		for (var y = 5; y < 15; y++) {
			for (var x = 5; x < 15; x++) {
				if (!two || (y < 9 && (x < 8 || x > 11))) {
					pixels[x + y * 20] = new Color32(9, 9, 9, 255);
				}
			}
		}
		texture.SetPixels32(pixels);
		return texture;
	}

	/// <summary>
	/// Setup runs inside the load callback so that Texture and the settings are in place before the
	/// Host.Frame after which the tests read the generated colliders; the object is then looked up
	/// again by its name "A".
	/// </summary>
	private static EvvivioCollider Collider(Action<EvvivioCollider> setup) {
		World.Load(() => setup(World.Add("A", Vector3.zero, typeof(EvvivioCollider)).GetComponent<EvvivioCollider>()));
		Host.Frame();
		return GameObject.Find("A").GetComponent<EvvivioCollider>();
	}

	[Fact]
	public void PixelsComeFromTheTextureAlphaOrFromBytesOrColours() {
		var texture = new Texture2D(2, 1);
		// Only alpha is kept: the colour channels 1, 2 and 3 are dropped, and 0 and 200 remain.
		texture.SetPixels32(new[] { new Color32(1, 2, 3, 0), new Color32(1, 2, 3, 200) });
		var collider = Collider(c => c.Texture = texture);
		Assert.Equal(new byte[] { 0, 200 }, collider.Pixels);
		// The byte overload takes the array as given and clears Texture; the Color32 overload
		// below again keeps only alpha, laid out here 1 wide and 2 high.
		collider.SetPixels(new byte[] { 5, 6, 7 }, 3, 1);
		Assert.Equal(new byte[] { 5, 6, 7 }, collider.Pixels);
		Assert.Null(collider.Texture);
		collider.SetPixels(new[] { new Color32(0, 0, 0, 9), new Color32(0, 0, 0, 8) }, 1, 2);
		Assert.Equal(new byte[] { 9, 8 }, collider.Pixels);
		Assert.Equal(new[] { 1, 2 }, new[] { collider.Width, collider.Height });
	}

	[Fact]
	public void SharedPixelsAreCopiedOnTheFirstEditOnly() {
		var texture = World.Solid(4, 4);
		var shared = Collider(c => c.Texture = texture);
		var before = shared.Pixels;
		// World.Solid gives an opaque texture, so every pixel starts at 255. The first SetPixel
		// swaps in a private copy and leaves both the old array and the cache's entry for the
		// texture at 255; later edits go into that copy in place.
		shared.SetPixel(0, 0, 0);
		Assert.NotSame(before, shared.Pixels);
		Assert.Equal(255, before[0]);
		Assert.Equal(255, PixelColliderCache.GetOriginalTextureToCollisionPixels(texture)[0]);
		before = shared.Pixels;
		shared.SetPixel(1, 0, 0);
		Assert.Same(before, shared.Pixels);
		// Changing Pivot keeps the edited pixel.
		shared.Pivot = Vector2.zero;
		Assert.Equal(0, shared.GetPixel(1, 0));

		// With sharing turned off, the component owns its array from the start, so even the first
		// edit goes into it in place.
		var own = Collider(c => { c.ShareCollisionPixelsUntilDirty = false; c.Texture = texture; });
		before = own.Pixels;
		own.SetPixel(0, 0, 0);
		Assert.Same(before, own.Pixels);
	}

	[Fact]
	public void PolygonPathsFollowThePixelsPivotAndScaleAndAreMadeAgainAfterAnEdit() {
		var collider = Collider(c => c.Texture = World.Solid(40, 20));
		var polygon = collider.GetComponent<PolygonCollider2D>();
		Assert.Single(collider.GetComponents<Collider2D>());
		Assert.Equal(1, polygon.pathCount);
		Assert.Equal(new Vector3(0.4f, 0.2f, 0), polygon.bounds.size);
		Assert.Equal(Vector3.zero, polygon.bounds.center);

		// At 200 pixels per unit the same pixels span 0.2 by 0.1, and the bottom-left pivot puts
		// the centre of that box at (0.1, 0.05).
		collider.PixelsPerUnit = 200;
		collider.PivotMode = PivotMode.Bottom | PivotMode.Left;
		Host.Frame();
		polygon = collider.GetComponent<PolygonCollider2D>();
		Assert.Single(collider.GetComponents<Collider2D>());
		Assert.Equal(new Vector3(0.1f, 0.05f, 0), polygon.bounds.center);

		// The rectangle clears x 0.08 to 0.11 across the whole height, which is pixel columns 16
		// to 22 at 200 pixels per unit, and so cuts the solid into two pieces; the path count
		// stays 1 until the next frame.
		new Rectangle(new Vector2(0.08f, -1), new Vector2(0.11f, 1), (byte)0).Change(collider.gameObject);
		Assert.Equal(1, polygon.pathCount);
		Host.Frame();
		Assert.Equal(2, polygon.pathCount);
	}

	[Fact]
	public void EdgeColliderModeMakesOneEdgeColliderPerSurface() {
		// Squares(true) gives two separate rectangles, so two edge colliders are expected, each a
		// closed outline whose first point repeats as its last, and no polygon collider at all.
		var collider = Collider(c => { c.ColliderType = ColliderType.EdgeCollider; c.Texture = Squares(true); });
		var edges = collider.GetComponents<EdgeCollider2D>();
		Assert.Equal(2, edges.Length);
		Assert.True(edges.All(e => e.points.Length > 3));
		Assert.True(edges.All(e => e.points[0] == e.points[e.points.Length - 1]));
		Assert.Empty(collider.GetComponents<PolygonCollider2D>());
	}

	[Fact]
	public void GenerationSettingsReduceOptimizeAndSmoothThePath() {
		// path builds a fresh scene with the given reduce, optimize and smooth settings over the
		// 10x10 square and returns the first polygon path.
		Func<int, int, int, Vector2[]> path = (reduce, optimize, smooth) => Collider(c => {
			c.ColliderGenerationSettings.ReduceResolutionTimes = reduce;
			c.ColliderGenerationSettings.OptimizePathAngleThreshold = optimize;
			c.ColliderGenerationSettings.SmoothPathAngleThreshold = smooth;
			c.Texture = Squares();
		}).GetComponent<PolygonCollider2D>().GetPath(0);
		var plain = path(1, 5, 0);
		Assert.Equal(8, plain.Length);
		Assert.Equal(24, path(1, -1, 0).Length);
		// Reduced once, the 20 columns become 10, each covering two; the square's columns 5 to 14
		// land in reduced columns 2 to 7, whose right edge is original pixel 16, which is 0.06
		// right of the centre pixel 10. Unreduced, the edge stays at pixel 15, giving 0.05.
		Assert.Equal(0.06f, plain.Max(p => p.x), 3);
		Assert.Equal(0.05f, path(0, 5, 0).Max(p => p.x), 3);
		Assert.NotEqual(plain, path(1, 5, 90));

		// 10 pixels reduced twice leave 2, each covering 4: the solid 4x4 corner ends at pixel 4.
		var corner = new Texture2D(10, 10);
		corner.SetPixels32(Enumerable.Range(0, 100).Select(i => new Color32(0, 0, 0, (byte)(i % 10 < 4 && i < 40 ? 255 : 0))).ToArray());
		var reducedTwice = Collider(c => { c.ColliderGenerationSettings.ReduceResolutionTimes = 2; c.Texture = corner; });
		// With the pivot at pixel 5 of 10, that edge sits at (4 - 5) / 100 = -0.01.
		Assert.Equal(-0.01f, reducedTwice.GetComponent<PolygonCollider2D>().GetPath(0).Max(p => p.x), 3);
	}

	[Fact]
	public void PixelRaycastHitsTheFirstSolidPixelWithItsNormal() {
		var texture = new Texture2D(40, 20);
		// Columns 20 to 39 are opaque, so with a centred pivot the solid half starts at x 0,
		// exactly one unit from the ray origin at x -1.
		texture.SetPixels32(Enumerable.Range(0, 800).Select(i => new Color32(0, 0, 0, (byte)(i % 40 >= 20 ? 255 : 0))).ToArray());
		var collider = Collider(c => c.Texture = texture);
		RaycastHit hit;
		Assert.True(collider.Raycast(new Ray(new Vector3(-1, 0.005f, 0), Vector3.right), out hit, 3));
		Assert.Equal(new Vector3(0, 0, 0), hit.Point);
		Assert.Equal(new Vector3(-1, 0, 0), hit.Normal);
		Assert.Equal(1, hit.Distance, 3);
		// A maximum of 0.9 stops short of that one unit, and y 0.2 passes above the texture's top
		// edge at 0.1.
		Assert.False(collider.Raycast(new Ray(new Vector3(-1, 0.005f, 0), Vector3.right), out hit, 0.9f));
		Assert.False(collider.Raycast(new Ray(new Vector3(-1, 0.2f, 0), Vector3.right), out hit, 3));

		// With a bottom-left pivot the texture spans x 0 to 0.4 and y 0 to 0.2, so the solid half
		// starts at x 0.2; the expected hit point has y 0.1 rather than the ray's 0.105.
		collider.PivotMode = PivotMode.Bottom | PivotMode.Left;
		Assert.True(collider.Raycast(new Ray(new Vector3(-1, 0.105f, 0), Vector3.right), out hit, 3));
		Assert.Equal(new Vector3(0.2f, 0.1f, 0), hit.Point);
		Assert.Equal(new Vector3(-1, 0, 0), hit.Normal);
	}

	[Fact]
	public void RotatedPixelLookupsFollowTheObjectsRotation() {
		var collider = Collider(c => c.Texture = World.Solid(40, 20));
		// 45 is the diagonal sqrt(40² + 20²) ≈ 44.7, rounded up. Centred in a 45-pixel square, the
		// 40x20 pixels cover columns of about 2.5 to 42.5 and rows of about 12.5 to 32.5, which
		// puts (5, 22) inside and (22, 5) outside.
		Assert.Equal(45, collider.Diameter);
		Assert.Equal(255, collider.GetRotatedPixel(5, 22));
		Assert.Equal(0, collider.GetRotatedPixel(22, 5));

		// A 90-degree turn swaps which of the two lookups is solid, once a frame has run after the
		// rotation.
		collider.transform.rotation = Quaternion.Euler(0, 0, 90);
		Host.Frame();
		Assert.Equal(0, collider.GetRotatedPixel(5, 22));
		Assert.Equal(255, collider.GetRotatedPixel(22, 5));
		Assert.Equal(255, collider.GetRotatedPixel(22, 22, false));
		Assert.Equal(0, collider.GetRotatedPixel(22, 22, true));
		Assert.Equal(255, collider.GetRotatedOutlinePixel(22, 41.5f));
	}
}
