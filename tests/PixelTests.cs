/*
 * Checks EvvivioTexture, which keeps an editable Color32 array beside a Texture2D and a sprite.
 * Components set from one source share it until the first SetPixel. Single-pixel edits reach the
 * texture only on the next frame. The sprite is rebuilt on every change of texture, pivot or
 * pixels per unit. Positions convert between pixel and world space through the pivot, the scale
 * and the transform.
 */
using System.Collections.Generic;
using System.Linq;
using Evvivio;
using StandIn;
using UnityEngine;
using Xunit;

public class PixelTests {
	private static readonly Color32 Red = new Color32(255, 0, 0, 255);

	private static Color32[] Numbered(int count) {
		// The red channel holds the index, so a pixel read back shows where in the source it came
		// from.
		return Enumerable.Range(0, count).Select(i => new Color32((byte)i, 0, 0, 255)).ToArray();
	}

	[Fact]
	public void TextureSharesTheSourceUntilTheFirstEditAndUploadsEditsOncePerFrame() {
		var source = World.Solid(4, 4);
		World.Load(() => {
			World.Add("A", Vector3.zero, typeof(EvvivioTexture)).GetComponent<EvvivioTexture>().SetTexture(source);
			World.Add("B", Vector3.zero, typeof(EvvivioTexture)).GetComponent<EvvivioTexture>().SetTexture(source);
		});
		Host.Frame();
		var a = GameObject.Find("A").GetComponent<EvvivioTexture>();
		var b = GameObject.Find("B").GetComponent<EvvivioTexture>();
		Assert.Same(source, a.Texture);
		// Two components set from the same source share a single pixel array until one of them is
		// edited.
		Assert.Same(a.Pixels, b.Pixels);

		// On a 4-wide texture, pixel (1, 2) is index 1 + 2 * 4 = 9. After the edit, the source, B
		// and even A's new texture still hold the old colour until Host.Frame uploads it.
		a.SetPixel(1, 2, Red);
		Assert.Equal(Red, a.GetPixel(1, 2));
		Assert.NotSame(source, a.Texture);
		Assert.NotEqual(Red, b.GetPixel(1, 2));
		Assert.NotEqual(Red, source.GetPixels32()[9]);
		Assert.NotEqual(Red, a.Texture.GetPixels32()[9]);
		Host.Frame();
		Assert.Equal(Red, a.Texture.GetPixels32()[9]);
		Assert.Same(a.Texture, a.GetComponent<SpriteRenderer>().sprite.texture);
	}

	[Fact]
	public void SetupEmptyAndSetPixelsOfAWholeImageOrASourceRectangle() {
		World.Load(() => World.Add("A", Vector3.zero, typeof(EvvivioTexture)));
		var texture = GameObject.Find("A").GetComponent<EvvivioTexture>();
		texture.SetupEmpty(3, 2);
		Assert.Equal(new[] { 3, 2 }, new[] { texture.Width, texture.Height });
		// SetupEmpty fills the texture with the default Color32, in which every channel is zero.
		Assert.Equal(new Color32(), texture.GetPixel(2, 1));

		var image = Numbered(16);
		texture.SetPixels(image, 4, 4);
		Assert.Equal(image[3 + 2 * 4], texture.GetPixel(3, 2));
		// Rect(1, 2, 3, 2) takes columns 1..3 of rows 2..3, so the texture becomes 3x2. Its (0, 0)
		// is image[9] and its (2, 1) is image[15]. SetPixels uploads at once, as the next
		// assertion shows.
		texture.SetPixels(image, 4, 4, null, new Rect(1, 2, 3, 2));
		Assert.Equal(new[] { 3, 2 }, new[] { texture.Width, texture.Height });
		Assert.Equal(image[1 + 2 * 4], texture.GetPixel(0, 0));
		Assert.Equal(image[3 + 3 * 4], texture.GetPixel(2, 1));
		Assert.Equal(texture.Pixels, texture.Texture.GetPixels32());
		// Unlike SetPixels, SetPixel waits for a frame. In a 3-wide texture, (2, 1) is index 2 + 1
		// * 3 = 5.
		texture.SetPixel(2, 1, Red);
		Host.Frame();
		Assert.Equal(Red, texture.Texture.GetPixels32()[5]);
	}

	[Fact]
	public void SpriteIsMadeAgainOnEveryChangeOfTexturePivotOrScale() {
		World.Load(() => World.Add("A", Vector3.zero, typeof(EvvivioTexture)));
		var texture = GameObject.Find("A").GetComponent<EvvivioTexture>();
		var renderer = texture.GetComponent<SpriteRenderer>();
		var sprites = new List<Sprite>();
		texture.SetTexture(World.Solid(10, 20));
		sprites.Add(renderer.sprite);
		texture.PivotMode = PivotMode.Bottom | PivotMode.Left;
		sprites.Add(renderer.sprite);
		// Bottom and Left together put the pivot at the corner (0, 0). Later, the custom pivot
		// (0.2, 1) on a 10x20 texture gives (2, 20) in pixels.
		Assert.Equal(Vector2.zero, renderer.sprite.pivot);
		texture.PivotMode = PivotMode.Custom;
		sprites.Add(renderer.sprite);
		texture.Pivot = new Vector2(0.2f, 1f);
		sprites.Add(renderer.sprite);
		Assert.Equal(new Vector2(2, 20), renderer.sprite.pivot);
		texture.PixelsPerUnit = 50;
		sprites.Add(renderer.sprite);
		Assert.Equal(50, renderer.sprite.pixelsPerUnit);
		// Five changes give five different sprites, so none of them was reused.
		Assert.Equal(5, sprites.Distinct().Count());
	}

	[Fact]
	public void PixelAndWorldPositionsFollowPivotScaleAndTransform() {
		World.Load(() => World.Add("A", new Vector3(2, 1, 0), typeof(EvvivioTexture)));
		var texture = GameObject.Find("A").GetComponent<EvvivioTexture>();
		texture.SetupEmpty(100, 50);
		// Pixel (60, 25) lies 10 pixels right of the centre (50, 25). The result 2.1 means 0.1
		// units, which fits a default of 100 pixels per unit.
		Assert.Equal(new Vector3(2.1f, 1, 0), texture.GetWorldPosition(new Vector3(60, 25)));
		texture.transform.rotation = Quaternion.Euler(0, 0, 90);
		texture.PixelsPerUnit = 50;
		texture.PivotMode = PivotMode.Bottom | PivotMode.Left;
		// At 50 pixels per unit with the pivot at the bottom-left, pixel (10, 0) is 0.2 units
		// along local x. The 90-degree turn carries that to world +y, giving (2, 1.2).
		Assert.Equal(new Vector3(2, 1.2f, 0), texture.GetWorldPosition(new Vector3(10, 0)));
		Assert.Equal(new Vector3(10, 0, 0), texture.GetPixelPosition(new Vector3(2, 1.2f, 0)));
	}
}
