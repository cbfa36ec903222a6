/*
 * Checks the geometry helpers one at a time: tracing outlines from a byte mask, halving
 * resolution, simplifying and smoothing paths, clipping segments and rays to a rectangle, choosing
 * pivots, and converting between world, local and pixel space. Each test builds its input by hand,
 * calls one helper and compares exact coordinates, so a change to rounding or to point order in a
 * helper shows up here. Only the last test sets up a scene, through World.Load, to get a
 * Transform.
 */
using System.Collections.Generic;
using System.Linq;
using Evvivio;
using Evvivio.Core;
using UnityEngine;
using Xunit;

public class CoreTests {
	/// <summary>
	/// Rows from top to bottom; '#' is solid.
	/// </summary>
	private static List<Contour.Surface> Outline(params string[] rows) {
		// rows[0] is the top row, but pixel y grows upward, so pixel row y reads rows[height - 1 -
		// y]. With four rows, y = 0 reads rows[3].
		int height = rows.Length, width = rows[0].Length;
		var pixels = new byte[width * height];
		for (var y = 0; y < height; y++) {
			for (var x = 0; x < width; x++) {
				pixels[x + y * width] = rows[height - 1 - y][x] == '#' ? (byte)255 : (byte)0;
			}
		}
		return new Contour(pixels, width, height).FindSurfaces();
	}

	[Fact]
	public void ContourOutlinesEachShapeAndClosesShapesThatTouchTheBorder() {
		// A 2x2 block in cells 1..2 gives eight outline points on half-pixel positions around it.
		// An example is (0.5, 1) on its left edge, and every point lies between 0.5 and 2.5.
		var one = Outline("....", ".##.", ".##.", "....");
		Assert.Single(one);
		Assert.Equal(8, one[0].Points.Count);
		Assert.True(one[0].Points.All(p => p.x >= 0.5f && p.x <= 2.5f && p.y >= 0.5f && p.y <= 2.5f));
		Assert.Contains(new Vector2(0.5f, 1), one[0].Points);
		Assert.Contains(new Vector2(2, 2.5f), one[0].Points);

		// Two separate single pixels give two surfaces, listed from left to right.
		var two = Outline("......", ".#..#.", "......");
		Assert.Equal(2, two.Count);
		Assert.True(two[0].Points.All(p => p.x < 2) && two[1].Points.All(p => p.x > 3));

		// A block in the top-left corner is closed outside the mask, as the point at x = -0.5
		// shows. All eight points are distinct, so closing the shape adds no repeated point.
		var border = Outline("##.", "##.", "...");
		Assert.Single(border);
		Assert.Equal(8, border[0].Points.Count);
		Assert.Contains(new Vector2(-0.5f, 2), border[0].Points);
		Assert.Equal(8, border[0].Points.Distinct().Count());

		// A pixel of the right neighbour, beside this mask's border, is outlined in the outer cells.
		var contour = new Contour(new byte[9], 3, 3);
		// Pixel index 3 of the neighbour is its (0, 1). Neighbours[2, 1] puts that neighbour to
		// the right, so the pixel appears at x = 3 here and is outlined between 2.5 and 3.5.
		contour.Neighbours[2, 1] = new Contour(new byte[] { 0, 0, 0, 255, 0, 0, 0, 0, 0 }, 3, 3);
		var neighbour = contour.FindSurfaces();
		Assert.Single(neighbour);
		Assert.True(neighbour[0].Points.All(p => p.x >= 2.5f && p.x <= 3.5f && p.y >= 0.5f && p.y <= 1.5f));
	}

	[Fact]
	public void ReduceResolutionAveragesTwoByTwoBlocksAndDropsAnOddLastRowAndColumn() {
		// The values are 10..150 in a 5x3 grid. The first block, at indices 0, 1, 5 and 6, holds
		// 10, 20, 60 and 70, which average to 40. The second, at indices 2, 3, 7 and 8, holds 30,
		// 40, 80 and 90, which average to 60. Column 4 and row 2 have no full block and are
		// dropped.
		var contour = new Contour(Enumerable.Range(1, 15).Select(i => (byte)(i * 10)).ToArray(), 5, 3);
		contour.ReduceResolution();
		Assert.Equal(new[] { 2, 1 }, new[] { contour.Width, contour.Height });
		Assert.Equal(new byte[] { 40, 60 }, contour.Pixels);
	}

	[Fact]
	public void OptimizePathDropsStraightRunsAndSmoothPathPullsInnerCornersButNotBorderPoints() {
		var square = new List<Vector2> {
			new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0), new Vector2(2, 1),
			new Vector2(2, 2), new Vector2(1, 2), new Vector2(0, 2), new Vector2(0, 1)
		};
		// Collinear midpoints such as (1, 0) and (2, 1) are removed, leaving only the four corners
		// in their original order.
		Assert.Equal(new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 2), new Vector2(0, 2) },
			PathOptimizer.OptimizePath(square, 5));

		var path = new List<Vector2> { new Vector2(-0.5f, 1), new Vector2(2, 1), new Vector2(3, 2), new Vector2(2, 3) };
		// With 100, the right-angle corner (3, 2) is pulled to (2, 2), the midpoint of its
		// neighbours, while the first point at x = -0.5 stays where it is. With 45, the path comes
		// back unchanged.
		var smooth = PathOptimizer.SmoothPath(path, 100, 10, 10);
		Assert.Equal(new Vector2(-0.5f, 1), smooth[0]);
		Assert.Equal(new Vector2(2, 2), smooth[2]);
		Assert.Equal(path, PathOptimizer.SmoothPath(path, 45, 10, 10));
	}

	[Fact]
	public void LineClipperClipsToTheRectangleAndRejectsWhatLiesOutside() {
		var area = new Rect(0, 0, 10, 10);
		Vector2 start = new Vector2(-5, 5), end = new Vector2(15, 5), clippedStart, clippedEnd;
		// The out overload writes its results elsewhere and leaves start as it was. The ref
		// overload then overwrites start and end in place.
		Assert.True(LineClipper.Clip(start, end, area, out clippedStart, out clippedEnd));
		Assert.Equal(new[] { new Vector2(0, 5), new Vector2(10, 5) }, new[] { clippedStart, clippedEnd });
		Assert.Equal(new Vector2(-5, 5), start);
		Assert.True(LineClipper.Clip(ref start, ref end, area));
		Assert.Equal(new[] { new Vector2(0, 5), new Vector2(10, 5) }, new[] { start, end });

		// This segment stays left of x = 0 for its whole length, so it is rejected.
		start = new Vector2(-5, -5);
		end = new Vector2(-1, 20);
		Assert.False(LineClipper.Clip(ref start, ref end, area));
		Vector3 rayEnd;
		// A ray starting at x = 9.5 leaves the area at x = 10. A ray starting outside at x = -5 is
		// rejected even though its direction points across the area.
		Assert.True(LineClipper.Clip(new Ray(new Vector3(9.5f, 5, 0), Vector3.right), out start, out rayEnd, area));
		Assert.Equal(new Vector3(10, 5, 0), rayEnd);
		Assert.False(LineClipper.Clip(new Ray(new Vector3(-5, 5, 0), Vector3.right), out start, out rayEnd, area));
	}

	[Fact]
	public void PivotHelperPrefersTopAndLeftAndScalesToPixels() {
		var all = PivotMode.Top | PivotMode.Bottom | PivotMode.Left | PivotMode.Right;
		// With every flag set, Top wins over Bottom and Left wins over Right. Right alone centres
		// the vertical axis, giving 0.5.
		Assert.Equal(new Vector2(0, 1), PivotHelper.GetPivot(all, Vector2.zero));
		Assert.Equal(new Vector2(1, 0.5f), PivotHelper.GetPivot(PivotMode.Right, Vector2.zero));
		Assert.Equal(new Vector2(0.3f, 0.7f), PivotHelper.GetPivot(PivotMode.Custom, new Vector2(0.3f, 0.7f)));
		// Center on 64x32 gives half of each size: (32, 16).
		Assert.Equal(new Vector2(32, 16), PivotHelper.GetPivotInPixels(new Vector2(64, 32), PivotMode.Center, Vector2.zero));
	}

	[Fact]
	public void UnitConversionsRoundTripThroughPixelSpace() {
		World.Load(() => World.Add("T", new Vector3(1, 2, 0)));
		var transform = GameObject.Find("T").transform;
		transform.rotation = Quaternion.Euler(0, 0, 30);
		var world = new Vector3(1.3f, 2.4f, 0);

		// Both overloads must round-trip exactly. In the local case, 0.2 scaled by 100 gives 20,
		// and adding 50 gives 70. The z value of 5 comes back as 0.
		var pixel = UnitConversionHelper.WorldToPixelSpace(transform, world, 50, 25, 100);
		Assert.Equal(world, UnitConversionHelper.PixelToWorldSpace(transform, pixel, 50, 25, 100));
		Assert.Equal(world, UnitConversionHelper.PixelToWorldSpace(transform, UnitConversionHelper.WorldToPixelSpace(transform, world, 100), 100));
		Assert.Equal(new Vector3(70, 0, 0), UnitConversionHelper.LocalToPixelSpace(new Vector3(0.2f, 0, 5), 50, 0, 100));
		Assert.Equal(new Vector3(0.2f, 0, 0), UnitConversionHelper.PixelToLocalSpace(new Vector3(70, 0, 0), 50, 0, 100));
	}
}
