/*
 * Labels the connected non-empty cells of a row-major width×height grid. Each region gets a number
 * from 1 upward, and empty cells stay 0. Each region's cell count and inclusive bounding box are
 * recorded in a RegionInfo. SplitRegions then copies each region into its own bounding-box-sized
 * array using those labels, so marking must come first. A caller may pass skipMarkPhase only after
 * MarkRegions has run on the same data. ThresholdRegionFinder treats values below a threshold as
 * empty.
 */
using System;
using System.Collections.Generic;

namespace Evvivio {
  public class RegionInfo {
    public int PixelCount;
    public int MaxX;
    public int MaxY;
    /// <summary>
    /// Starting at int.MaxValue lets the first filled cell set the minimum. The maxima can start at
    /// 0 because coordinates are never negative.
    /// </summary>
    public int MinX = int.MaxValue;
    public int MinY = int.MaxValue;

    /// <summary>
    /// Bounds are inclusive: MinX 3 and MaxX 5 give a width of 3.
    /// </summary>
    public int Width { get { return MaxX - MinX + 1; } }
    public int Height { get { return MaxY - MinY + 1; } }
  }

  public class RegionFinder<T> {
    private struct RegionFillInstruction {
      public int x;
      public int y;
      public RegionFillInstruction(int x, int y) { this.x = x; this.y = y; }
    }

    /// <summary>
    /// The first four pairs are the orthogonal neighbours and the last four are the diagonals, so a
    /// neighbour count of 4 or 8 takes a prefix of these arrays.
    /// </summary>
    private static int[] OffsetsX = new int[] { 0, 1, 0, -1, 1, 1, -1, -1 };
    private static int[] OffsetsY = new int[] { 1, 0, -1, 0, 1, -1, 1, -1 };

    private bool allowDiagonalConnections;

    protected int width;
    protected int height;
    private int[] regions;
    private RegionInfo[] regionInfos;

    public RegionFinder(int width, int height, bool allowDiagonalConnections) {
      this.width = width;
      this.height = height;
      // The label array is reused across calls and cleared at the start of each search.
      this.regions = new int[width * height];
      this.allowDiagonalConnections = allowDiagonalConnections;
    }

    public int MarkRegions(T[] array) {
      FindRegions(array);
      // regionInfos[k] describes the cells labelled k + 1.
      return regionInfos.Length;
    }

    public RegionInfo[] RegionInfos { get { return regionInfos; } }
    public int[] Regions { get { return regions; } }

    public class Region {
      public readonly RegionInfo Info;
      public readonly T[] Data;

      public Region(RegionInfo info, T[] data) {
        Info = info;
        Data = data;
      }
    }

    public Region[] SplitRegions(T[] array, bool skipMarkPhase) {
      if (!skipMarkPhase) {
        MarkRegions(array);
      }
      return SplitRegions(array, RegionInfos, this.width, this.height, regions);
    }

    public static Region[] SplitRegions(T[] array, RegionInfo[] regionInfos, int width, int height, int[] regions) {
      int regionInfoCount = regionInfos.Length;

      Region[] result = new Region[regionInfoCount];
      for (int i = 0; i < regionInfoCount; i++) {
        RegionInfo info = regionInfos[i];
        result[i] = new Region(info, FindRegionData(info, width, height, array, regions, i + 1));
      }

      return result;
    }

    /// <summary>
    /// Cells inside the bounding box that belong to other regions, or are empty, stay default(T).
    /// For example, a region at (3,2) and (4,3) yields a 2×2 array with two default entries.
    /// </summary>
    private static T[] FindRegionData(RegionInfo info, int width, int height, T[] array, int[] regions, int regionIndex) {
      T[] result = new T[info.Width * info.Height];
      for (int y = 0; y < info.Height; y++) {
        for (int x = 0; x < info.Width; x++) {
          int realX = x + info.MinX;
          int realY = y + info.MinY;
          if (regionIndex == regions[realX + realY * width]) {
            result[x + y * info.Width] = array[realX + realY * width];
          }
        }
      }
      return result;
    }

    protected virtual bool IsEmpty(ref T value) {
      // With the default test, zero or null values count as empty.
      return value.Equals(default(T));
    }

    #region Private methods

    private void FindRegions(T[] array) {
      var infos = new List<RegionInfo>();

      Array.Clear(regions, 0, regions.Length);
      // Labels start at 1 because 0 marks a cell as unvisited.
      int index = 1;
      for (int y = 0; y < height; y++) {
        for (int x = 0; x < width; x++) {
          // Because the scan is row-major, regions are numbered in the order their lowest-row,
          // then lowest-column cell is reached.
          if (!IsEmpty(ref array[y * width + x]) && regions[y * width + x] == 0) {
            var info = new RegionInfo();
            infos.Add(info);
            Fill(info, array, regions, x, y, index++);
          }
        }
      }

      regionInfos = infos.ToArray();
    }

    private void Fill(RegionInfo info, T[] array, int[] result, int x, int y, int marker) {
      // An explicit stack keeps large regions from growing the call stack, as recursion would.
      var stack = new Stack<RegionFillInstruction>();
      stack.Push(new RegionFillInstruction(x, y));

      while (stack.Count > 0) {
        var instr = stack.Pop();

        // Neighbours are pushed without bounds checks and filtered here instead.
        if (instr.x < 0 || instr.x >= width || instr.y < 0 || instr.y >= height) {
          continue;
        }

        // A cell may be pushed several times, but this check lets it be labelled and counted only
        // once.
        if (result[instr.y * width + instr.x] != 0 || IsEmpty(ref array[instr.y * width + instr.x])) {
          continue;
        }

        result[instr.y * width + instr.x] = marker;

        info.PixelCount++;

        info.MaxX = Math.Max(info.MaxX, instr.x);
        info.MaxY = Math.Max(info.MaxY, instr.y);
        info.MinX = Math.Min(info.MinX, instr.x);
        info.MinY = Math.Min(info.MinY, instr.y);

        var neighborCount = allowDiagonalConnections ? 8 : 4;
        for (int i = 0; i < neighborCount; i++) {
          stack.Push(new RegionFillInstruction(instr.x + OffsetsX[i], instr.y + OffsetsY[i]));
        }
      }
    }
    #endregion
  }

  public class ThresholdRegionFinder<T> : RegionFinder<T> where T : IComparable<T> {
    private T threshold;
    public ThresholdRegionFinder(int width, int height, bool allowDiagonalConnections, T threshold) : base(width, height, allowDiagonalConnections) {
      this.threshold = threshold;
    }
    protected override bool IsEmpty(ref T value) {
      // With a byte threshold of 128, the value 127 is empty and 128 is filled.
      return value.CompareTo(threshold) < 0;
    }
  }
}
