/*
 * Changes every pixel of an axis-aligned box spanned by two world corners, in a texture, a
 * collider or both, by passing each one to ChangePixel. FindAllAffectedGameObjects picks candidate
 * objects with a physics area overlap of the same corners.
 */
namespace Evvivio.Shapes
{
    using UnityEngine;

    public class Rectangle : Shape
    {
        /// <summary>
        /// Start must map to the lower-left pixel corner and End to the upper-right; the other way
        /// round, the box is empty and nothing changes.
        /// </summary>
        public Vector2 Start;
        public Vector2 End;

        public Rectangle( Vector2 start, Vector2 end, Color32 color) : base(color)
        {
            this.Start = start;
            this.End = end;
        }

        public Rectangle(Vector2 start, Vector2 end, byte isoValue) : base(isoValue)
        {
            this.Start = start;
            this.End = end;
        }
        
        public Rectangle(Vector2 start, Vector2 end, System.Action<CurrentPixelData> shapeChangeFunction) : base(shapeChangeFunction)
        {
            this.Start = start;
            this.End = end;
        }

        protected override void ChangeContainers(EvvivioTexture texture, EvvivioCollider collider, int width, int height)
        {
            var pixelContainer = texture != null ? (IPixelContainer)texture : (IPixelContainer)collider;

            var positionInPixelsStart = pixelContainer.GetPixelPosition(Start);
            var positionInPixelsEnd = pixelContainer.GetPixelPosition(End);

            // Corners are truncated to whole pixels and clamped to valid indices. A Start at pixel
            // (3.7, 2.2) and an End at (10.9, 5.5) give columns 3 to 10 and rows 2 to 5, 32 pixels
            // in all.
            var minX = Mathf.Max(0, (int)positionInPixelsStart.x);
            var maxX = Mathf.Min((int)positionInPixelsEnd.x, pixelContainer.Width - 1);
            var minY = Mathf.Max(0, (int)positionInPixelsStart.y);
            var maxY = Mathf.Min((int)positionInPixelsEnd.y, pixelContainer.Height - 1);

            // A box one pixel wide or tall holds that column or row, since the loops below include
            // both ends.
            if(minX > maxX || minY > maxY)
            {
                return;
            }

            var hasEdited = false;
            for(var x = minX; x <= maxX; x++)
            {
                for(var y = minY; y <= maxY; y++)
                {
                    // PrepareEditing is called once per present container, just before the first
                    // write.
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

        public override GameObject[] FindAllAffectedGameObjects(int layerMask = -1)
        {            
            // Start and End serve as opposite corners of the overlap area; only hit objects with
            // an IPixelContainer component are returned.
            Collider2D[] colliders2d = Physics2D.OverlapAreaAll(Start, End, layerMask);
            
            var gameObjects = new System.Collections.Generic.List<GameObject>();
            for(var i = 0; i < colliders2d.Length; i++)
            {
                var gameObject = colliders2d[i].gameObject;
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
