/*
 * Covers the larger components built on EvvivioTexture and EvvivioCollider. Terrain2D and
 * LargeEvvivioTexture cut a texture into blocks and pass every setting on to each block.
 * PixelSplitter turns separate pixel regions into new objects, using the region finders checked
 * here. The file also checks ObjectPool through GameObjectPoolComponent, and TrailFader. The tests
 * build scenes with World.Load and let Host.Frame or Host.Run apply changes, so what each
 * assertion checks depends on which frame it runs after.
 */
using System;
using System.Linq;
using Evvivio;
using Evvivio.Pooling;
using Evvivio.Samples.TopDown;
using Evvivio.Shapes;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class TerrainTests {
	/// <summary>
	/// Pixel (x, y) has red x and green y.
	/// </summary>
	private static Texture2D Numbered(int width, int height) {
		// Each pixel's colour encodes its own position. The channels are bytes, so this holds only
		// while width and height stay at 256 or below, and 150x100 fits.
		var texture = new Texture2D(width, height);
		texture.SetPixels32(Enumerable.Range(0, width * height).Select(i => new Color32((byte)(i % width), (byte)(i / width), 0, 255)).ToArray());
		return texture;
	}

	[Fact]
	public void GeneratorBuildsTheBlocksAndEachSetterReachesEveryBlock() {
		World.Load(() => {
			var generator = World.Add("Terrain", Vector3.zero, typeof(TextureTerrain2DGenerator)).GetComponent<TextureTerrain2DGenerator>();
			generator.Texture = Numbered(150, 100);
			generator.BackTexture = World.Solid(150, 100);
		});
		var terrain = GameObject.Find("Terrain").GetComponent<Terrain2D>();
		terrain.GenerateWithGenerator();
		Host.Frame();
		// A 150x100 texture in blocks of 64 gives columns 64, 64 and 22 wide and rows 64 and 36
		// high, so there are 3 by 2 blocks.
		Assert.Equal(new[] { 3, 2 }, new[] { terrain.BlocksX, terrain.BlocksY });
		Assert.Equal(new[] { 64, 64, 22 }, terrain.Blocks.Take(3).Select(b => b.FrontTexture.Width));
		// Blocks are stored row by row, so i % 3 == 2 picks the right-hand column: blocks 2 and 5.
		Assert.Equal(new[] { 64, 36 }, terrain.Blocks.Where((b, i) => i % 3 == 2).Select(b => b.Collider.Height));
		var last = terrain.Blocks[5];
		// The last block starts at pixel (128, 64). Its pixel (21, 35) carries the terrain's pixel
		// (149, 99).
		Assert.Equal(new Rect(128, 64, 22, 36), last.PixelArea);
		Assert.Equal(new Color32(128 + 21, 64 + 35, 0, 255), last.FrontTexture.GetPixel(21, 35));
		Assert.Equal(255, last.Collider.GetPixel(21, 35));
		Assert.Equal(new Color32(200, 100, 50, 255), last.BackTexture.GetPixel(0, 0));
		Assert.Equal(new Vector3(0.64f, 0.32f, 0), last.FrontTexture.transform.position);
		Assert.Single(last.Collider.GetComponents<PolygonCollider2D>());

		var material = new Material();
		var backMaterial = new Material();
		var physicsMaterial = new PhysicsMaterial2D("Rock");
		var polygon = last.Collider.GetComponent<PolygonCollider2D>();
		terrain.SortingOrder = 4;
		terrain.SortingLayerId = 2;
		terrain.Material = material;
		terrain.BackMaterial = backMaterial;
		terrain.PixelsPerUnit = 50;
		Host.Frame();
		// The bounds size 0.44 by 0.72 is 22 / 50 by 36 / 50, so the collider now uses 50 pixels
		// per unit.
		Assert.Equal(new Vector3(0.44f, 0.72f, 0), last.Collider.GetComponent<PolygonCollider2D>().bounds.size);
		terrain.IsoValueThreshold = 10;
		terrain.NormalAccuracy = NormalAccuracy.Zero;
		terrain.PhysicsMaterial = physicsMaterial;
		terrain.ReduceResolutionTimes = 0;
		Host.Frame();
		// Changing the threshold, normal accuracy, material or resolution rebuilds the polygon.
		// The old component is replaced, not added to.
		Assert.NotSame(polygon, last.Collider.GetComponent<PolygonCollider2D>());
		Assert.Single(last.Collider.GetComponents<PolygonCollider2D>());
		Assert.Equal(new Vector3(1.28f, 0.64f, 0), last.FrontTexture.transform.position);
		Assert.Equal(new Vector3(1.28f, 0.64f, 0), last.BackTexture.transform.position);

		Action<TerrainBlock> hasTheTerrainsSettings = block => {
			var front = block.FrontTexture.GetComponent<SpriteRenderer>();
			var back = block.BackTexture.GetComponent<SpriteRenderer>();
			// The back layer is drawn one order below the front (4 and 3). Both keep sorting layer
			// 2.
			Assert.Equal(new[] { 4, 3, 2, 2 }, new[] { front.sortingOrder, back.sortingOrder, front.sortingLayerID, back.sortingLayerID });
			Assert.Same(material, front.sharedMaterial);
			Assert.Same(backMaterial, back.sharedMaterial);
			Assert.Equal(new[] { 50f, 50, 50 }, new[] { block.Collider.PixelsPerUnit, block.FrontTexture.PixelsPerUnit, block.BackTexture.PixelsPerUnit });
			Assert.Equal(10, block.Collider.IsoValueThreshold);
			Assert.Equal(NormalAccuracy.Zero, block.Collider.NormalAccuracy);
			Assert.Same(physicsMaterial, block.Collider.Material);
			Assert.Equal(0, block.Collider.ColliderGenerationSettings.ReduceResolutionTimes);
		};
		hasTheTerrainsSettings(last);

		// Setting BlockSize rebuilds the blocks, 150 / 100 gives 2 by 1. The new blocks must still
		// carry every earlier setting.
		terrain.BlockSize = 100;
		Assert.Equal(new[] { 2, 1 }, new[] { terrain.BlocksX, terrain.BlocksY });
		foreach (var block in terrain.Blocks) {
			hasTheTerrainsSettings(block);
		}
		Assert.Equal(new Vector3(1, 0, 0), terrain.Blocks[1].FrontTexture.transform.position);

		// Clear sets Blocks to null and removes all children. After generating again, destroying
		// the Terrain2D removes its textures by the next frame.
		terrain.Clear();
		Assert.Null(terrain.Blocks);
		Assert.Equal(0, terrain.transform.childCount);
		terrain.GenerateWithGenerator();
		Object.Destroy(terrain);
		Host.Frame();
		Assert.Null(Object.FindObjectOfType<EvvivioTexture>());
	}

	[Fact]
	public void WithoutAGeneratorTheTerrainLogsAnErrorAndBuildsNothing() {
		// With no generator, GenerateWithGenerator only logs an error and builds no block.
		World.Load(() => World.Add("Terrain", Vector3.zero, typeof(Terrain2D)));
		GameObject.Find("Terrain").GetComponent<Terrain2D>().GenerateWithGenerator();
		Assert.Contains("Error: Terrain2D component needs a Terrain2D Generator component.", Host.Log);
		Assert.Null(GameObject.Find("Terrain").GetComponent<Terrain2D>().Blocks);
		Assert.Null(Object.FindObjectOfType<EvvivioTexture>());
	}

	[Fact]
	public void LargeTextureIsSplitIntoTilesShowingTheirPixelAreas() {
		World.Load(() => World.Add("Large", new Vector3(2, 1, 0), typeof(LargeEvvivioTexture)));
		var large = GameObject.Find("Large").GetComponent<LargeEvvivioTexture>();
		var material = new Material();
		large.BlockSize = 64;
		large.Material = material;
		large.Texture = Numbered(150, 100);
		Assert.Equal(new[] { 3, 2 }, new[] { large.BlocksX, large.BlocksY });
		// The six tiles are children of a single object with this name.
		Assert.Equal(6, GameObject.Find("LargeChangeableTexture.ProxyGO").transform.childCount);
		// Tile 0 is 64x64, so its centre is pixel (32, 32). The texture's centre is (75, 50). The
		// offset of 43 and 18 pixels, or 0.43 and 0.18 units, is taken from (2, 1).
		Assert.Equal(new Vector3(1.57f, 0.82f, 0), large.Blocks[0].Texture.transform.position);
		var last = large.Blocks[5].Texture;
		Assert.Equal(new[] { 22, 36 }, new[] { last.Width, last.Height });
		Assert.Equal(new Color32(128, 64, 0, 255), last.GetPixel(0, 0));
		Assert.Same(material, last.GetComponent<Renderer>().sharedMaterial);

		large.BlockSize = 100;
		large.PixelsPerUnit = 50;
		Assert.Equal(new[] { 2, 1 }, new[] { large.BlocksX, large.BlocksY });
		Assert.Equal(50, large.Blocks[1].Texture.PixelsPerUnit);
		// With blocks of 100, tile 1 starts at column 100, so its first pixel has red 100.
		Assert.Equal(new Color32(100, 0, 0, 255), large.Blocks[1].Texture.GetPixel(0, 0));
	}

	/// <summary>
	/// The rock sits at (2, 1), turned 180 degrees, with mass 8 and velocity (1, 2). The texture is
	/// given to both the texture and the collider. setup runs inside the load, so its settings are
	/// in place before the scene starts.
	/// </summary>
	private static PixelSplitter Rock(Texture2D texture, Action<PixelSplitter> setup = null) {
		World.Load(() => {
			var rock = World.Add("Rock", new Vector3(2, 1, 0), typeof(PixelSplitter), typeof(Rigidbody2D));
			rock.transform.rotation = Quaternion.Euler(0, 0, 180);
			rock.GetComponent<EvvivioTexture>().SetTexture(texture);
			rock.GetComponent<EvvivioCollider>().Texture = texture;
			rock.GetComponent<Rigidbody2D>().mass = 8;
			rock.GetComponent<Rigidbody2D>().velocity = new Vector2(1, 2);
			if (setup != null) {
				setup(rock.GetComponent<PixelSplitter>());
			}
		});
		return GameObject.Find("Rock").GetComponent<PixelSplitter>();
	}

	[Fact]
	public void ACutObjectSplitsIntoFragmentsAndTheOriginalIsDestroyed() {
		var splitter = Rock(World.Solid(40, 20), s => { s.DynamicMass = true; s.RemoveColliderPixelThreshold = 20; });
		Host.Frame();
		// Splitting an object that is still whole returns nothing and keeps the original.
		Assert.Empty(splitter.Split());
		Assert.True(splitter);

		var rock = splitter.gameObject;
		// This clears a strip across the whole height, leaving pieces 8 and 26 pixels wide.
		new Rectangle(new Vector2(2.135f, 2), new Vector2(2.085f, 0), (byte)0).Change(rock);
		var start = rock.transform.position;
		var fragments = splitter.Split();
		Host.Frame();
		Assert.False(rock);
		Assert.Equal(2, fragments.Count);
		var small = fragments[0];
		var large = fragments[1];
		Assert.Equal(new[] { 8, 20 }, new[] { small.GetComponent<EvvivioTexture>().Width, small.GetComponent<EvvivioTexture>().Height });
		Assert.Equal(26, large.GetComponent<EvvivioCollider>().Width);
		// The small piece is moved 0.16 units, plus one frame of velocity (1, 2), which is (0.02,
		// 0.04).
		Assert.Equal(start + new Vector3(0.16f, 0, 0) + new Vector3(0.02f, 0.04f, 0), small.transform.position);
		Assert.Equal(Quaternion.Euler(0, 0, 180), large.transform.rotation);
		// DynamicMass shares the mass 8 by width out of the 40 columns: 8 * 8 / 40 = 1.6 and 8 *
		// 26 / 40 = 5.2.
		Assert.Equal(new[] { 1.6f, 5.2f }, fragments.Select(f => (float)Math.Round(f.GetComponent<Rigidbody2D>().mass, 3)));
		Assert.Equal(new Vector2(1, 2), large.GetComponent<Rigidbody2D>().velocity);
		// With RemoveColliderPixelThreshold at 20, the small piece has neither a collider nor a
		// splitter, while the large one keeps its collider.
		Assert.Null(small.GetComponent<EvvivioCollider>());
		Assert.Null(small.GetComponent<PixelSplitter>());
		Assert.NotNull(large.GetComponent<EvvivioCollider>());
	}

	[Fact]
	public void TrySplitOnStartSplitsSeparateRegionsAtStart() {
		var texture = World.Solid(40, 20);
		var pixels = texture.GetPixels32();
		for (var y = 0; y < 20; y++) {
			// Clearing column 20 on every row cuts the image into two 20-pixel halves.
			pixels[20 + y * 40] = new Color32();
		}
		texture.SetPixels32(pixels);
		Rock(texture, s => { s.TrySplitOnStart = true; s.GetComponent<EvvivioCollider>().PixelsPerUnit = 50; });
		Host.Frame();
		Assert.Null(GameObject.Find("Rock"));
		Assert.Equal(20, GameObject.Find("Rock(Clone)").GetComponent<EvvivioTexture>().Width);
		// The left half's centre is 10 pixels left of the middle: 0.2 units at 50, turned half
		// round, then one step of the velocity.
		Assert.Equal(new Vector3(2.2f, 1, 0) + new Vector3(0.02f, 0.04f, 0), GameObject.Find("Rock(Clone)").transform.position);
	}

	[Fact]
	public void RegionFinderConnectsDiagonalsOnlyWhenAllowedAndTheThresholdCountsAsFilled() {
		// The grid holds 5 at (0, 0), 5 in the centre and 4 at (2, 2), which touch only at
		// corners. Without diagonals that is 3 regions, and with them it is 1 region of 3 pixels
		// spanning a width of 3.
		var grid = new byte[] { 5, 0, 0, 0, 5, 0, 0, 0, 4 };
		Assert.Equal(3, new RegionFinder<byte>(3, 3, false).MarkRegions(grid));
		var diagonal = new RegionFinder<byte>(3, 3, true);
		Assert.Equal(1, diagonal.MarkRegions(grid));
		Assert.Equal(3, diagonal.RegionInfos[0].PixelCount);
		Assert.Equal(3, diagonal.RegionInfos[0].Width);
		// With threshold 5, the values 5 and 6 count as filled but the centre 4 does not, so the
		// two corners stay apart as 2 regions.
		Assert.Equal(2, new ThresholdRegionFinder<byte>(3, 3, true, 5).MarkRegions(new byte[] { 5, 0, 0, 0, 4, 0, 0, 0, 6 }));
	}

	[Fact]
	public void PoolHandsOutResetObjectsAndKeepsReleasedOnesUpToItsCapacity() {
		// A fresh name keeps this pool apart from any pool registered by another test.
		var name = Guid.NewGuid().ToString();
		World.Load(() => {
			var pool = World.Add("Pool", Vector3.zero, typeof(GameObjectPoolComponent)).GetComponent<GameObjectPoolComponent>();
			pool.Name = name;
			pool.MaxCapacity = 1;
			pool.Prefab = Host.Prefab(World.Add("Bullet", Vector3.zero, typeof(Recorder)));
		});
		// Both Gets create objects, and each new object receives PoolReset.
		var first = ObjectPool<GameObject>.Get(name);
		var second = ObjectPool<GameObject>.Get(name);
		Assert.NotSame(first, second);
		Assert.True(first.activeInHierarchy);
		Assert.Equal(new[] { "PoolReset" }, first.GetComponent<Recorder>().Messages);

		// Release deactivates the object, hides it in the hierarchy and sends PoolRelease.
		// Releasing a second object goes over MaxCapacity 1, so that object is destroyed by the
		// next frame.
		ObjectPool<GameObject>.Release(name, first);
		Assert.False(first.activeInHierarchy);
		Assert.Equal(HideFlags.HideInHierarchy, first.hideFlags);
		Assert.Equal("PoolRelease", first.GetComponent<Recorder>().Messages.Last());
		ObjectPool<GameObject>.Release(name, second);
		Host.Frame();
		Assert.False(second);

		Assert.Same(first, ObjectPool<GameObject>.Get(name));
		Assert.True(first.activeInHierarchy);
		Assert.Equal(HideFlags.None, first.hideFlags);
		Assert.Equal("PoolReset", first.GetComponent<Recorder>().Messages.Last());
		// Get on a name with no registered pool throws.
		Assert.Throws<InvalidOperationException>(() => ObjectPool<GameObject>.Get("no such pool"));

		// A released object goes with its scene; the pool, kept on load, makes a new one.
		ObjectPool<GameObject>.Release(name, first);
		Host.LoadScene("Next");
		Assert.False(first);
		Assert.True(ObjectPool<GameObject>.Get(name));
	}

	[Fact]
	public void TrailFaderFadesAfterItsDelayAndDestroysItsObject() {
		World.Load(() => {
			foreach (var name in new[] { "Fading", "Still" }) {
				// Both faders wait 0.5 seconds, but only Fading fades on startup.
				var fader = World.Add(name, Vector3.zero, typeof(LineRenderer), typeof(TrailFader)).GetComponent<TrailFader>();
				fader.LineRenderer = fader.GetComponent<LineRenderer>();
				fader.StartDelay = 0.5f;
				fader.FadeOnStartup = name == "Fading";
			}
		});
		var line = GameObject.Find("Fading").GetComponent<LineRenderer>();
		// Alpha is still 1 when the delay ends. Half a second later it is near 0.5, with both ends
		// fading together. By 1.6 seconds the object is gone, while Still keeps alpha 1.
		Host.Run(0.5f);
		Assert.Equal(1, line.startColor.a);
		Host.Run(0.5f);
		Assert.InRange(line.startColor.a, 0.45f, 0.55f);
		Assert.Equal(line.startColor.a, line.endColor.a);
		Host.Run(0.6f);
		Assert.False(line);
		Assert.Equal(1, GameObject.Find("Still").GetComponent<LineRenderer>().startColor.a);
	}
}
