/*
 * Holds the one pixel a shape is changing: its coordinates, its containers, and a writable copy of
 * its colour and iso value that the callback edits and Shape writes back.
 */
namespace Evvivio.Shapes
{
    using UnityEngine;

    public class CurrentPixelData
    {
        public int X { get; private set; }

        public int Y { get; private set; }

        public Color32 Color;

        public byte IsoValue;

        public EvvivioCollider Collider { get; private set; }

        public EvvivioTexture Texture { get; private set; }

        public void Fill(int x, int y, EvvivioCollider collider, EvvivioTexture texture)
        {
            X = x;
            Y = y;
            Texture = texture;
            Collider = collider;

            // Pixels are stored row by row, so (x, y) sits at x + y * Width; a missing container
            // leaves a zero default.
            Color = texture != null ? texture.Pixels[x + y * texture.Width] : default(Color32);
            IsoValue = collider != null ? collider.Pixels[x + y * collider.Width] : (byte)0;
        }
        
        public Vector2 WorldPosition
        {
            get
            {
                // The cast to object makes this a plain reference check; here the collider is
                // preferred over the texture.
                var pixelContainer = (object)Collider != null ? (IPixelContainer)Collider : (IPixelContainer)Texture;
                return pixelContainer.GetWorldPosition(new Vector2(X, Y));
            }
        }
    }
}
