/*
 * Changes every pixel whose distance from a world point lies between an inner and an outer radius,
 * in a texture, a collider or both. ChangeContainers turns the radii into pixels, scans a clamped
 * box around the centre and passes each pixel in the band to the base class's ChangePixel.
 * FindAllAffectedGameObjects finds the candidate objects with a physics circle of the outer
 * radius. With an inner radius of zero the whole disc is changed.
 */
namespace Evvivio.Shapes
{
    using UnityEngine;

    public class CircleWithEdge : Shape
    {
        /// <summary>
        /// Radii are in world units; ChangeContainers scales them by the container's PixelsPerUnit
        /// before squaring.
        /// </summary>
        public float InnerRadius;
        public float OuterRadius;
        public Vector2 WorldPosition;

        public CircleWithEdge( float innerRadius, float outerRadius, Vector2 worldPosition, Color32 color) : base(color)
        {
            this.InnerRadius = innerRadius;
            this.OuterRadius = outerRadius;
            this.WorldPosition = worldPosition;
        }

        public CircleWithEdge(float innerRadius, float outerRadius, Vector2 worldPosition, byte isoValue) : base(isoValue)
        {
            this.InnerRadius = innerRadius;
            this.OuterRadius = outerRadius;
            this.WorldPosition = worldPosition;
        }

        public CircleWithEdge(float innerRadius, float outerRadius, Vector2 worldPosition, System.Action<CurrentPixelData> shapeChangeFunction) : base(shapeChangeFunction)
        {
            this.InnerRadius = innerRadius;
            this.OuterRadius = outerRadius;
            this.WorldPosition = worldPosition;
        }

        /// <summary>
        /// The texture, when given, supplies the pixel scale and the position mapping; otherwise
        /// the collider does. The band test compares squared distances, so no square root is
        /// needed: with PixelsPerUnit 10, InnerRadius 0.5 and OuterRadius 1 the bounds are 25 and
        /// 100, so a pixel 7 pixels away (49) is changed and one 4 away (16) is not.
        /// </summary>
        protected override void ChangeContainers(EvvivioTexture texture, EvvivioCollider collider, int width, int height)
        {
            var pixelContainer = texture != null ? (IPixelContainer)texture : (IPixelContainer)collider;

            var squaredInnerRadius = InnerRadius * pixelContainer.PixelsPerUnit;
            var squaredOuterRadius = OuterRadius * pixelContainer.PixelsPerUnit;
            squaredInnerRadius *= squaredInnerRadius;
            squaredOuterRadius *= squaredOuterRadius;
            
            var positionInPixels = pixelContainer.GetPixelPosition(WorldPosition);
            // The bounding box is offset by the squared radius rather than the radius, so it
            // covers more columns than the disc needs; it starts on a whole pixel, so the distance
            // test below is made at the pixel that gets changed.
            float minX = Mathf.Max(0, (int)(positionInPixels.x - squaredOuterRadius));
            float maxX = Mathf.Min((int)positionInPixels.x + squaredOuterRadius, pixelContainer.Width);
            float minY = Mathf.Max(0, (int)(positionInPixels.y - squaredOuterRadius));
            float maxY = Mathf.Min((int)positionInPixels.y + squaredOuterRadius, pixelContainer.Height);

            // Nothing is changed when the centre lies so far off the container that the clamped
            // box is empty.
            if(minX >= maxX || minY >= maxY)
            {
                return;
            }

            var hasEdited = false;
            for (var x = minX; x < maxX; x++)
            {
                for (var y = minY; y < maxY; y++)
                {
                    var squaredMagnitude = Vector3.SqrMagnitude(positionInPixels - new Vector3(x, y));
                    if(squaredMagnitude >= squaredInnerRadius && squaredMagnitude <= squaredOuterRadius)
                    {
                        // PrepareEditing runs once per present container, just before the first
                        // pixel is written, and not at all when no pixel falls in the band.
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

        /// <summary>
        /// Keeps only hit objects that carry an IPixelContainer component; the default layer mask
        /// of -1 takes every layer.
        /// </summary>
        public override GameObject[] FindAllAffectedGameObjects(int layerMask = -1)
        {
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
