/*
 * Serializable record grouping a front texture, a back texture, a collider and a Rect named
 * PixelArea.
 */
namespace Evvivio
{
    using System;
    using UnityEngine;
    
    [Serializable]
    public class TerrainBlock
    {
        public EvvivioTexture FrontTexture;
        public EvvivioTexture BackTexture;
        public EvvivioCollider Collider;
        public Rect PixelArea;
        
        public TerrainBlock()
        {
        }
    }
}
