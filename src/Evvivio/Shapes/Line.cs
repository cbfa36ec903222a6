/*
 * Fills a straight stroke of given thickness between two world points in a texture, a collider or
 * both. ChangeContainers builds the stroke as a quad and clips its edges to the container. It
 * traces them with DrawToBuffer into per-row left and right limits, then fills each row between
 * them through ChangePixel. FindAllAffectedGameObjects sweeps a physics circle along the segment.
 */
namespace Evvivio.Shapes
{
    // http://rosettacode.org/wiki/Bitmap/Bresenham%27s_line_algorithm#C.23
    
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class Line : Shape
    {
        /// <summary>
        /// Full width in world units; each side of the centre line gets half of it.
        /// </summary>
        public float Thickness;
        public Vector2 Start;
        public Vector2 End;

        public Line( float thickness, Vector2 start, Vector2 end, Color32 color) : base(color)
        {
            this.Thickness = thickness;
            this.Start = start;
            this.End = end;
        }

        public Line(float thickness, Vector2 start, Vector2 end, byte isoValue) : base(isoValue)
        {
            this.Thickness = thickness;
            this.Start = start;
            this.End = end;
        }
        
        public Line(float thickness, Vector2 start, Vector2 end, System.Action<CurrentPixelData> shapeChangeFunction) : base(shapeChangeFunction)
        {
            this.Thickness = thickness;
            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// Bresenham's integer line walk that, instead of plotting, widens each row's span: left[y]
        /// keeps the smallest x seen and right[y] the largest. The end point is not recorded
        /// because the loop breaks on reaching it. The four edges are traced as a closed loop, so
        /// each corner is still recorded as the start of the next edge. Rows outside the buffers
        /// are skipped.
        /// </summary>
        private void DrawToBuffer(int x0, int y0, int x1, int y1, int[] left, int[] right)
        {
            var dx = Math.Abs(x1 - x0);
            var sx = x0 < x1 ? 1 : -1;
            var dy = -Math.Abs(y1 - y0);
            var sy = y0 < y1 ? 1 : -1;
            var err = dx+dy;

            while (true)
            {
                if(x0 == x1 && y0 == y1)
                {
                    break;
                }
                
                if(y0 >= 0 && y0 < left.Length)
                {
                    left[y0] = Math.Min(left[y0], x0);
                    right[y0] = Math.Max(right[y0], x0);
                }
                
                // Doubling err lets both the x step and the y step be decided against dx and dy
                // without fractions; on a diagonal both branches fire.
                var e2 = 2 * err;
                if(e2 > dy)
                {
                    err += dy;
                    x0 += sx;
                }
                if (e2 < dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }
        }

        protected override void ChangeContainers(EvvivioTexture texture, EvvivioCollider collider, int width, int height)
        {
            var pixelContainer = texture != null ? (IPixelContainer)texture : (IPixelContainer)collider;

            // normalT is the direction turned a quarter to the right and scaled to half the
            // thickness. For Start (0,0), End (2,0) and Thickness 1 it becomes (0,-0.5), giving
            // the corners (0,0.5), (2,0.5), (2,-0.5) and (0,-0.5) before pixel mapping.
            var normal = (End - Start).normalized;
            var normalT = normal * Thickness * 0.5f;
            var temp = normalT.x;
            normalT.x = normalT.y;
            normalT.y = -temp;

            var pos1 = (Vector2)pixelContainer.GetPixelPosition(Start - normalT);
            var pos2 = (Vector2)pixelContainer.GetPixelPosition(End - normalT);
            var pos3 = (Vector2)pixelContainer.GetPixelPosition(End + normalT);
            var pos4 = (Vector2)pixelContainer.GetPixelPosition(Start + normalT);
            
            // The clip rectangle runs from 0 to the last pixel index on each axis.
            var rect = new Rect(0, 0, width - 1, height - 1);
            Vector2 clippedPos1;
            Vector2 clippedPos2;
            Vector2 clippedPos3;
            Vector2 clippedPos4;
            
            var isLineVisible = LineClipper.Clip(pos1, pos2, rect, out clippedPos1, out clippedPos2);
            // Each Clip call writes again the corner it shares with the previous edge, so
            // clippedPos2 and clippedPos3 keep the start points from the later call.
            isLineVisible = LineClipper.Clip(pos2, pos3, rect, out clippedPos2, out clippedPos3) || isLineVisible;
            isLineVisible = LineClipper.Clip(pos3, pos4, rect, out clippedPos3, out clippedPos4) || isLineVisible;
            // The quad is drawn if any of the three clipped edges is visible. Otherwise it can still
            // cross the container with its start edge or cover it whole, drawn from its unclipped
            // corners, so it is skipped only when its bounds miss the container.
            if(!isLineVisible && (Mathf.Max(Mathf.Max(pos1.x, pos2.x), Mathf.Max(pos3.x, pos4.x)) < rect.xMin ||
                Mathf.Min(Mathf.Min(pos1.x, pos2.x), Mathf.Min(pos3.x, pos4.x)) > rect.xMax ||
                Mathf.Max(Mathf.Max(pos1.y, pos2.y), Mathf.Max(pos3.y, pos4.y)) < rect.yMin ||
                Mathf.Min(Mathf.Min(pos1.y, pos2.y), Mathf.Min(pos3.y, pos4.y)) > rect.yMax))
            {
                return;
            }

            // int.MaxValue and int.MinValue mark a row that no edge touched; for such a row the
            // fill loop below runs zero times.
            int[] left = new int[height];
            int[] right = new int[height];
            for(int i = 0; i < height; i++)
            {
                left[i] = int.MaxValue;
                right[i] = int.MinValue;
            }
            
            DrawToBuffer((int)clippedPos1.x, (int)clippedPos1.y, (int)clippedPos2.x, (int)clippedPos2.y, left, right);
            DrawToBuffer((int)clippedPos2.x, (int)clippedPos2.y, (int)clippedPos3.x, (int)clippedPos3.y, left, right);
            DrawToBuffer((int)clippedPos3.x, (int)clippedPos3.y, (int)clippedPos4.x, (int)clippedPos4.y, left, right);
            DrawToBuffer((int)clippedPos4.x, (int)clippedPos4.y, (int)clippedPos1.x, (int)clippedPos1.y, left, right);

            var minY = (int)Mathf.Min(Mathf.Min(clippedPos1.y, clippedPos2.y), Mathf.Min(clippedPos3.y, clippedPos4.y));
            var maxY = (int)Mathf.Max(Mathf.Max(clippedPos1.y, clippedPos2.y), Mathf.Max(clippedPos3.y, clippedPos4.y));

            var hasEdited = false;
            
            for(var y = minY; y <= maxY; y++)
            {
                if(y < 0 || y >= height) continue;
                
                // Each row is filled from its leftmost to its rightmost traced pixel, both
                // included; since the outline is convex, each row is a single run.
                for(var x = left[y]; x <= right[y]; x++)
                {
                    if(x < 0 || x >= width || y < 0 || y >= height) continue;
                    
                    // PrepareEditing runs once per present container before the first write, and
                    // not at all when the quad covers no pixel.
                    if(!hasEdited)
                    {
                        hasEdited = true;
                            
                        if(texture)
                        {
                            texture.PrepareEditing();
                        }
                            
                        if(collider)
                        {
                            collider.PrepareEditing();
                        }
                    }
                        
                    ChangePixel(texture, collider, x, y);
                }
            }
        }

        /// <summary>
        /// Sweeps a circle of radius Thickness from Start over the segment's length, and keeps hit
        /// objects that carry an IPixelContainer.
        /// </summary>
        public override GameObject[] FindAllAffectedGameObjects(int layerMask = -1)
        {
            var hits2d = Physics2D.CircleCastAll(Start, Thickness, (End - Start).normalized, Vector2.Distance(Start, End), layerMask);
            var gameObjects = new System.Collections.Generic.List<GameObject>();
            for(var i = 0; i < hits2d.Length; i++)
            {
                var gameObject = hits2d[i].collider.gameObject;
                var pixelContainer = gameObject.GetComponent<IPixelContainer>();
                if(pixelContainer != null)
                {
                    gameObjects.Add(gameObject);
                }
            }
            return gameObjects.ToArray();
        }
    }
}
