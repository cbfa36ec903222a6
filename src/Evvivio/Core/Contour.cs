using System.Collections.Generic;
using UnityEngine;

namespace Evvivio.Core {
	/// <summary>
	/// Marching squares implementation = polygonizer
	/// </summary>
	public class Contour {
		/// <summary>
		/// Segment in a doubly linked chain; connecting may reverse a chain so all segments run in
		/// the same direction.
		/// </summary>
		private class Line {
			public Line Next;
			public Line Prev;
			public bool Marked;
			
			public Vector2 Start;
			public Vector2 End;

			public Line(float x0, float y0, float x1, float y1) {
				this.Start = new Vector2(x0, y0);
				this.End = new Vector2(x1, y1);
			}

			private void CreateConnection(Line b) {
				// Start already has a successor, so the chain is reversed so it can be linked.
				if (this.Next != null) {
					this.FlipChain();
				}
				this.Next = b;
				b.Prev = this;
			}

			public void Connect(Line b) {
				// Four end-matching cases; the flips make the shared point become this End and b
				// Start.
				if (this.End == b.Start) {
					this.CreateConnection(b);
				} else if (this.Start == b.Start) {
					this.FlipChain();
					this.Connect(b);
				} else if (this.Start == b.End) {
					b.Connect(this);
				} else if (this.End == b.End) {
					b.FlipChain();
					this.Connect(b);
				}
			}

			private void FlipChain() {
				// Reverses each segment and swaps links, walking along the old Next from the
				// chain's first segment, so segments before this one are reversed too.
				var first = this;
				while (first.Prev != null) {
					first = first.Prev;
				}
				for(var cur = first; cur != null; ) {
					cur.Flip();
					var val = cur.Next;
					cur.Next = cur.Prev;
					cur.Prev = val;
					cur = val;
				}
			}

			private void Flip() {
				var val = this.Start;
				this.Start = this.End;
				this.End = val;
			}
		}

		private class Cell {
			public Line[] Lines;

			public void Connect(Cell a) {
				if (a == null) {
					return;
				}
				for(int i = 0; i < (this.Lines == null ? 0 : this.Lines.Length); i++) {
					for(int j = 0; j < (a.Lines == null ? 0 : a.Lines.Length); j++) {
						this.Lines[i].Connect(a.Lines[j]);
					}
				}
			}

			public void Add(params Line[] lines) {
				this.Lines = lines;
			}
		}

		public Contour[,] Neighbours = new Contour[3,3];
		public byte[] Pixels { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public byte SolidThreshold = 128;

		public Contour(byte[] pixels, int width, int height) {
			this.Pixels = pixels;
			this.Width = width;
			this.Height = height;
		}

		private const int LeftBottom = 0;
		private const int RightBottom = 1;
		private const int RightTop = 2;
		private const int LeftTop = 3;

		private const float epsilon = (1.0f / 256.0f);

		/// <summary>
		/// Halves each side by averaging 2x2 blocks; odd last rows and columns are dropped, so 5x3
		/// becomes 2x1.
		/// </summary>
		public void ReduceResolution() {
			var newWidth = this.Width / 2;
			var newHeight = this.Height / 2;

			var newPixels = new byte[newWidth * newHeight];

			for (int y = 0; y < newHeight; y++) {
				for(int x = 0; x < newWidth; x++) {
					var val = 0;

					// 2x2 box filter
					for(int dx = 0; dx < 2; dx++) {
						for(int dy = 0; dy < 2; dy++) {
							val += this.Pixels[(x * 2 + dx) + ((y * 2 + dy) * this.Width)];
						}
					}

					// Reduce resalution and reapply threshold
					// (results in better approximation)
					newPixels[x + (y * newWidth)] = (byte)(val / 4);
				}
			}

			this.Pixels = newPixels;
			this.Width = newWidth;
			this.Height = newHeight;
		}

		/// <summary>
		/// Return a collection of polygons representing connected edges in the pixel mask.
		/// </summary>
		/// <returns></returns>
		public List<Surface> FindSurfaces() {
			// Grid covers x and y from -2 to Width or Height, stored at offset 2.
			var cells = new Cell[this.Width + 3, this.Height + 3];
			var mask = new byte[4];
			
			// Loop starts at -2 so the zero border is included and shapes touching the edge still
			// close.
			for(int y = -2; y <= this.Height; y++) {
				for(int x = -2; x <= this.Width; x++) {
					// Iso values in cell vertices
					mask[LeftBottom] = this.GetIsoValue(x, y + 1);
					mask[RightBottom] = this.GetIsoValue(x + 1, y + 1);
					mask[RightTop] = this.GetIsoValue(x + 1, y);
					mask[LeftTop] = this.GetIsoValue(x, y);

					// Create a set of edges from it
					this.CreateEdges(mask, x, y, cells);
				}
			}

			// Connect edges into polygons
			return this.ExtractEdgesFromCells(cells);
		}

		/// <summary>
		/// Get the iso value closest to the vertex at (x, y)
		/// </summary>
		private byte GetIsoValue(int x, int y) {
			// Outer ring is always empty.
			if (x == -2 || y == -2 || x > this.Width || y > this.Height) {
				// Return the most distant (quite efficient with big contour)
				return 0;
			}

			// Another 3x3 grid of polygon sets
			if (x == -1 || y == -1 || x == this.Width || y == this.Height) {
				int ncx = x == -1 ? 0 : x == this.Width ? 2 : 1;
				int ncy = y == -1 ? 0 : y == this.Height ? 2 : 1;

				// Wrap around pixel coordinates if needed
				if (ncx == 0)
					x += this.Width;
				// Maps -1 or Width into the neighbour's own range using this mask's size, so
				// neighbours must match it; a coordinate inside the range stays as it is.
				if (ncx == 2)
					x -= this.Width;
				if (ncy == 0)
					y += this.Height;
				if (ncy == 2)
					y -= this.Height;

				return this.GetNeighbourCellValue(ncx, ncy, x, y);
			}

			// Return value into a pixel mask
			return this.Pixels[x + y * this.Width];
		}

		/// <summary>
		/// Get an isovalue from a cell in a neighbourhood
		/// </summary>
		private byte GetNeighbourCellValue(int cellDX, int cellDY, int x, int y) {
			var cell = this.Neighbours[cellDX, cellDY];
			if (cell == null) {
				return 0;
			}

			// Mask from the neighbour
			return cell.Pixels[x + y * this.Width];
		}

		/// <summary>
		/// Connect lines into polygon chains
		/// </summary>
		private List<Surface> ExtractEdgesFromCells(Cell[,] cells) {
			var surfaces = new List<Surface>();
			// Each chain is marked while followed, so every closed loop becomes one surface. All
			// cells are read, up to index Width + 2, where shapes of the neighbours can lie.
			for (int y = 0; y <= this.Height + 2; y++) {
				for (int x = 0; x <= this.Width + 2; x++) {
					if (cells[x, y] == null) continue;
					// Follow lines to its end, export points
					for(int i = 0; i < cells[x, y].Lines.Length; i++) {
						var line = cells[x, y].Lines[i];
						if (line.Marked) continue;
						line.Marked = true;
						var surface = new Surface();
						surfaces.Add(surface);
						surface.Points.Add(line.End);
						// Stops on returning to the first segment, or at the end of an open chain.
						for (var cur = line.Next; cur != null && cur != line; cur = cur.Next) {
							surface.Points.Add(cur.End);
							cur.Marked = true;
						}
					}
				}
			}
			return surfaces;
		}

		private float GetT(byte a, byte b) {
			// Always the midpoint, so edges pass through cell centres; the iso values are not
			// used.
			return 0.5f;
		}



		/// <summary>
		/// Create edges from iso values
		/// </summary>
		private void CreateEdges(byte[] isoValues, int x, int y, Cell[,] cells) {
			int cellMask = 0;
			for(int i = 0; i < 4; i++) {
				if (isoValues[i] >= this.SolidThreshold) {
					// Bit i is set when corner i reaches SolidThreshold.
					cellMask |= 1 << i;
				}
			}

			// All empty or all solid gives no boundary.
			if (cellMask == 0 || cellMask == 15) {
				// Shortcut for empty and solid areas
				return;
			}

			// Nasty method to create lines form mask
			var cell = new Cell();
			// Complementary masks share one line, since only the boundary shape matters.
			switch (cellMask) {
				case 1:
				case 14: {
						// LeftTop-LeftBottom
						float top = GetT(isoValues[LeftTop], isoValues[LeftBottom]);
						float right = GetT(isoValues[LeftBottom], isoValues[RightBottom]);
						cell.Add(new Line(x,	y + top,	x + right,		y + 1.0f));
						break;
					}
				case 2:
				case 13: {
						// LeftTop-RightTop
						float left = GetT(isoValues[LeftBottom], isoValues[RightBottom]);
						float bottom = GetT(isoValues[RightTop], isoValues[RightBottom]);
						cell.Add(new Line( x + left, y + 1.0f, x +1.0f, y + bottom));
						break;
					}
				case 3:
				case 12: {
						// LeftBottom-RightBottom
						float left = GetT(isoValues[LeftTop], isoValues[LeftBottom]);
						float right = GetT(isoValues[RightTop], isoValues[RightBottom]);
						cell.Add(new Line(x, y + left, x + 1.0f, y + right));
						break;
					}
				case 4:
				case 11: {
						// RightBottom-RightTop
						float left = GetT(isoValues[LeftTop], isoValues[RightTop]);
						float bottom = GetT(isoValues[RightTop], isoValues[RightBottom]);
						cell.Add(new Line(x + left, y, x +1.0f, y + bottom));
						break;
					}
				case 5: {
						// LeftTop-LeftBottom, LeftBottom-RightBottom
						float lt = GetT(isoValues[LeftTop], isoValues[LeftBottom]);
						float lb = GetT(isoValues[LeftTop], isoValues[RightTop]);
						float rt = GetT(isoValues[LeftBottom], isoValues[RightBottom]);
						float rb = GetT(isoValues[RightTop], isoValues[RightBottom]);
						cell.Add(new Line(x, y + lt, x + lb, y),
								 new Line(x + rt, y + 1.0f, x + 1.0f, y + rb));
						break;
					}
				case 6:
				case 9: {
						// RightBottom-RightTop, LeftTop-RightTop
						float lb = GetT(isoValues[LeftTop], isoValues[RightTop]);
						float rt = GetT(isoValues[LeftBottom], isoValues[RightBottom]);
						cell.Add(new Line(x + lb, y, x + rt, y + 1.0f));
						break;
					}
				case 7:
				case 8: {
						// LeftTop-LeftBottom, RightBottom-RightTop
						float lt = GetT(isoValues[LeftTop], isoValues[LeftBottom]);
						float rb = GetT(isoValues[LeftTop], isoValues[RightTop]);
						cell.Add(new Line(x, y + lt, x + rb, y));
						break;
					}
				case 10: {
						// LeftTop-LeftBottom, RightBottom-RightTop
						float lt = GetT(isoValues[LeftTop], isoValues[LeftBottom]);
						float lb = GetT(isoValues[LeftBottom], isoValues[RightBottom]);
						float rt = GetT(isoValues[LeftTop], isoValues[RightTop]);
						float rb = GetT(isoValues[RightTop], isoValues[RightBottom]);
						cell.Add(new Line(x, y + lt, x + lb, y + 1.0f),
								 new Line(x + rt, y, x + 1.0f, y + rb));
						break;
					}
			}

			// Shifts to array index; x and y from -2 become 0.
			x += 2;
			y += 2;

			cells[x, y] = cell;

			// Joins with the left and lower cells, already built since loops go up in x and y.
			if (x > 0) {
				cell.Connect(cells[x - 1, y]);
			}
			if (y > 0) {
				cell.Connect(cells[x, y - 1]);
			}
		}

		/// <summary>
		/// Represents a single closed polygon chain
		/// </summary>
		public class Surface {
			public List<Vector2> Points = new List<Vector2>();
		}
	}
}
