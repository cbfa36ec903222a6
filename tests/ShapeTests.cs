/*
 * Exercises the shapes that edit pixel objects, and Evvivio's Physics2D raycasts over those
 * objects. A shape's Change, ChangeChildren or ChangeAll writes an alpha and iso value, or a
 * callback's result, into both the EvvivioTexture and the EvvivioCollider of each object it
 * covers. At reads both back as one string, so one assertion checks that they agree. Objects are
 * 40x20 images from World.Solid, and pixels a shape misses read as Untouched.
 */
using Evvivio;
using Evvivio.Shapes;
using StandIn;
using UnityEngine;
using Xunit;
using Physics2D = Evvivio.Physics2D;
using RaycastHit = Evvivio.RaycastHit;

public class ShapeTests {
	private static EvvivioTexture Texture(string name) { return GameObject.Find(name).GetComponent<EvvivioTexture>(); }
	private static EvvivioCollider Collider(string name) { return GameObject.Find(name).GetComponent<EvvivioCollider>(); }

	/// <summary>
	/// Pixel (x, y) of the named object as colour and iso value.
	/// </summary>
	private static string At(string name, int x, int y) {
		return Texture(name).GetPixel(x, y) + " " + Collider(name).GetPixel(x, y);
	}

	/// <summary>
	/// This is the colour and iso value that every pixel of a World.Solid image starts with.
	/// </summary>
	private const string Untouched = "RGBA(200, 100, 50, 255) 255";

	[Fact]
	public void EachShapeSetsAColourAnIsoValueOrACallbacksResultOnThePixelsItCoversInTextureAndCollider() {
		World.Load(() => {
			for (var i = 0; i < 5; i++) {
				// The five objects sit two units apart, so each shape reaches only its own object.
				World.Pixels("T" + i, new Vector3(i * 2, 0, 0), World.Solid(40, 20));
			}
		});
		Host.Frame();

		// A radius of 2.5 pixels: the squared radius has a fraction, the disc stays centred.
		new Circle(0.025f, new Vector2(0, 0), new Color32(255, 0, 0, 100)).Change(GameObject.Find("T0"));
		// The centre (0, 0) falls on pixel (20, 10). Pixel 22 is 2 away, inside the 2.5-pixel
		// radius, and pixel 17 is 3 away, outside it. A colour with alpha 100 also sets the iso
		// value to 100.
		Assert.Equal("RGBA(255, 0, 0, 100) 100", At("T0", 22, 10));
		Assert.Equal(Untouched, At("T0", 17, 10));

		// A byte value keeps RGB and sets only alpha and iso to 0. Pixel 22 lies within the ring,
		// and the centre pixel 20 is inside the hole, so it stays untouched.
		new Ring(0.01f, 0.025f, new Vector2(2, 0), (byte)0).Change(GameObject.Find("T1"));
		Assert.Equal("RGBA(200, 100, 50, 0) 0", At("T1", 22, 10));
		Assert.Equal(Untouched, At("T1", 20, 10));

		// The callback sees the pixel's current colour, so blue 50 comes back as red 50.
		new CircleWithEdge(0.01f, 0.025f, new Vector2(4, 0), p => {
			p.Color = new Color32(p.Color.b, 0, 0, 7);
			p.IsoValue = 7;
		}).Change(GameObject.Find("T2"));
		Assert.Equal("RGBA(50, 0, 0, 7) 7", At("T2", 20, 12));
		Assert.Equal(Untouched, At("T2", 20, 10));

		// The line runs 0.3 units past each side of T3, whose half-width is 0.2 units. Row 10 is
		// therefore cleared from column 0 to 39, while row 2, 0.08 units away, is not.
		new Line(0.04f, new Vector2(5.7f, 0), new Vector2(6.3f, 0), (byte)0).Change(GameObject.Find("T3"));
		Assert.Equal("RGBA(200, 100, 50, 0) 0", At("T3", 0, 10));
		Assert.Equal("RGBA(200, 100, 50, 0) 0", At("T3", 39, 10));
		Assert.Equal(Untouched, At("T3", 20, 2));
		// A line thicker than the object covers it without any edge crossing it.
		new Line(1, new Vector2(5.5f, 0), new Vector2(6.5f, 0), (byte)5).Change(GameObject.Find("T3"));
		Assert.Equal("RGBA(200, 100, 50, 5) 5", At("T3", 20, 2));

		// The corners lie 0.1 units, or 10 pixels, either side of the centre pixel (20, 10).
		// Column 30 is inside and column 31 is just past it.
		new Rectangle(new Vector2(7.9f, -0.05f), new Vector2(8.1f, 0.05f), (byte)9).Change(GameObject.Find("T4"));
		Assert.Equal("RGBA(200, 100, 50, 9) 9", At("T4", 30, 15));
		Assert.Equal(Untouched, At("T4", 31, 15));
	}

	[Fact]
	public void ChangeChildrenVisitsTheChildrenAndAFilterSkipsObjects() {
		World.Load(() => {
			var parent = World.Add("Parent", Vector3.zero);
			World.Pixels("C1", Vector3.zero, World.Solid(40, 20)).transform.parent = parent.transform;
			World.Pixels("C2", Vector3.zero, World.Solid(40, 20)).transform.parent = parent.transform;
		});
		Host.Frame();
		var parentObject = GameObject.Find("Parent");
		var erase = new Circle(0.05f, Vector2.zero);

		// Change on the parent alone leaves its children as they were. ChangeChildren goes down to
		// them, and the filter that returns false for C2 skips it.
		erase.Change(parentObject);
		Assert.Equal(Untouched, At("C1", 20, 10));
		erase.ChangeChildren(go => go.name != "C2", parentObject);
		Assert.Equal("RGBA(0, 0, 0, 0) 0", At("C1", 20, 10));
		Assert.Equal(Untouched, At("C2", 20, 10));
		// With several objects and a filter, only those the filter accepts are changed.
		erase.Change(go => go.name == "C2", GameObject.Find("C1"), GameObject.Find("C2"));
		Assert.Equal("RGBA(0, 0, 0, 0) 0", At("C2", 20, 10));
	}

	[Fact]
	public void ChangeAllFindsTheObjectsThroughUnityPhysicsAndAShapeThatMissesChangesNothing() {
		World.Load(() => {
			World.Pixels("Near", Vector3.zero, World.Solid(40, 20));
			World.Pixels("Far", new Vector3(3, 0, 0), World.Solid(40, 20));
		});
		Host.Frame();
		// These references are kept so the test can show that a shape that misses leaves both
		// arrays as the same instances.
		var farPixels = Collider("Far").Pixels;
		var farColours = Texture("Far").Pixels;

		// ChangeAll is given no objects and finds Near by itself. The circle at (10, 0) is far
		// from Far at x = 3 and changes nothing there.
		new Circle(0.05f, Vector2.zero).ChangeAll();
		Assert.Equal("RGBA(0, 0, 0, 0) 0", At("Near", 20, 10));
		new Circle(0.05f, new Vector2(10, 0)).Change(GameObject.Find("Far"));
		Assert.Same(farPixels, Collider("Far").Pixels);
		Assert.Same(farColours, Texture("Far").Pixels);
		Assert.Equal(Untouched, At("Far", 20, 10));
	}

	[Fact]
	public void RaycastTakesTheNearestHitAndRefinesOrDropsProxyHitsByThePixels() {
		World.Load(() => {
			// Pixels is set up with ColliderType.Bounds, so physics sees it through a proxy
			// collider.
			World.Add("Box", new Vector3(3, 0, 0), typeof(BoxCollider2D));
			World.Pixels("Pixels", new Vector3(1.5f, 0, 0), World.Solid(40, 20), ColliderType.Bounds);
		});
		Host.Frame();
		RaycastHit hit;

		var ray = new Ray(Vector3.zero, Vector3.right);
		// RaycastAll reports both objects, and Raycast keeps the nearest one. The pixel object
		// spans x 1.3..1.7, so the ray hits at 1.3 on a face whose normal is -x.
		Assert.Equal(2, Physics2D.RaycastAll(ray, 10).Length);
		Assert.True(Physics2D.Raycast(ray, out hit, 10));
		Assert.Equal(new Vector3(1.3f, 0, 0), hit.Point);
		Assert.Equal(new Vector3(-1, 0, 0), hit.Normal);
		Assert.Same(GameObject.Find("Pixels"), hit.Collider.gameObject);

		// At y = 0.15 the ray passes above the pixels, which reach only 0.1. Any proxy hit is
		// dropped, and only the box is left, hit at x = 2.5. A range of 2 ends before the box.
		var aboveThePixels = new Ray(new Vector3(0, 0.15f, 0), Vector3.right);
		Assert.True(Physics2D.Raycast(aboveThePixels, out hit, 10));
		Assert.Single(Physics2D.RaycastAll(aboveThePixels, 10));
		Assert.Equal(new Vector3(2.5f, 0.15f, 0), hit.Point);
		Assert.IsType<BoxCollider2D>(hit.Collider);
		Assert.False(Physics2D.Raycast(aboveThePixels, out hit, 2));
	}
}
