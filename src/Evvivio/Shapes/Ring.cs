/*
 * Changes the pixels in a band between two radii around a world point, in a texture, a collider or
 * both. ChangeContainers maps the radii and the centre into pixel space and scans a clamped box.
 * Each pixel whose squared distance lies in the band goes to ChangePixel.
 * FindAllAffectedGameObjects collects the objects that a physics circle of the outer radius
 * overlaps and that have an IPixelContainer.
 */
namespace Evvivio.Shapes
{
    using UnityEngine;

    public class Ring : Shape
    {
        /// <summary>
        /// Both radii are in world units; the band includes pixels lying exactly at either radius.
        /// </summary>
        public float InnerRadius;
        public float OuterRadius;
        public Vector2 WorldPosition;

        public Ring( float innerRadius, float outerRadius, Vector2 worldPosition, Color32 color) : base(color)
        {
            this.InnerRadius = innerRadius;
            this.OuterRadius = outerRadius;
            this.WorldPosition = worldPosition;
        }

        public Ring(float innerRadius, float outerRadius, Vector2 worldPosition, byte isoValue) : base(isoValue)
        {
            this.InnerRadius = innerRadius;
            this.OuterRadius = outerRadius;
            this.WorldPosition = worldPosition;
        }
        
        public Ring(float innerRadius, float outerRadius, Vector2 worldPosition, System.Action<CurrentPixelData> shapeChangeFunction) : base(shapeChangeFunction)
        {
            this.InnerRadius = innerRadius;
            this.OuterRadius = outerRadius;
            this.WorldPosition = worldPosition;
        }

        protected override void ChangeContainers(EvvivioTexture texture, EvvivioCollider collider, int width, int height)
        {
            var pixelContainer = texture != null ? (IPixelContainer)texture : (IPixelContainer)collider;

            // Each radius is scaled by PixelsPerUnit and squared, so the test below needs no
            // square root. PixelsPerUnit 20, InnerRadius 1 and OuterRadius 1.5 give 400 and 900,
            // and a pixel 25 pixels from the centre (625) is changed.
            var squaredInnerRadius = InnerRadius * pixelContainer.PixelsPerUnit;
            var squaredOuterRadius = OuterRadius * pixelContainer.PixelsPerUnit;
            squaredInnerRadius *= squaredInnerRadius;
            squaredOuterRadius *= squaredOuterRadius;
            
            var positionInPixels = pixelContainer.GetPixelPosition(WorldPosition);
            // The box reaches out by the squared radius, not the radius, so it is larger than the
            // ring; it starts on a whole pixel, so the distance test is made at the pixel written.
            float minX = Mathf.Max(0, (int)(positionInPixels.x - squaredOuterRadius));
            float maxX = Mathf.Min((int)positionInPixels.x + squaredOuterRadius, pixelContainer.Width);
            float minY = Mathf.Max(0, (int)(positionInPixels.y - squaredOuterRadius));
            float maxY = Mathf.Min((int)positionInPixels.y + squaredOuterRadius, pixelContainer.Height);

            // An empty box, from a centre far enough outside the container, ends the call before
            // any editing is prepared.
            if(minX >= maxX || minY >= maxY)
            {
                return;
            }

            var hasEdited = false;
            // The upper bounds are exclusive, so the scan never passes the last column or row.
            for(var x = minX; x < maxX; x++)
            {
                for(var y = minY; y < maxY; y++)
                {
                    var squaredMagnitude = Vector3.SqrMagnitude(positionInPixels - new Vector3(x, y));
                    if(squaredMagnitude >= squaredInnerRadius && squaredMagnitude <= squaredOuterRadius)
                    {
                        // The first pixel in the band triggers PrepareEditing on each present
                        // container; later pixels skip it.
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
                        
                        ChangePixel(texture, collider, (int)x, (int)y);
                    }
                }
            }
        }

        public override GameObject[] FindAllAffectedGameObjects(int layerMask = -1)
        {
            // The layer mask defaults to -1, every layer; hits without an IPixelContainer
            // component are dropped.
            Collider2D[] colliders2d = Physics2D.OverlapCircleAll(WorldPosition, OuterRadius, layerMask);
            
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
