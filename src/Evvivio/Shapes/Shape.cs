/*
 * Base for shapes that edit pixel containers: subclasses decide which pixels a shape covers, and
 * Shape runs a per-pixel callback on each one and stores the result. The public Change methods
 * find or take game objects, optionally walk their children and filter them, then call
 * ChangeContainers with each object's texture and collider. ChangePixel loads a pixel into a
 * reused CurrentPixelData, calls ShapeChangeFunction and writes the colour and iso value back.
 */
namespace Evvivio.Shapes
{
	using System;
	using UnityEngine;
    
    public abstract class Shape
    {
        public Action<CurrentPixelData> ShapeChangeFunction;

        /// <summary>
        /// One instance is refilled for every pixel, so no object is made per pixel; a callback
        /// that keeps the reference sees it change.
        /// </summary>
        private CurrentPixelData internalCurrentPixelData = new CurrentPixelData();

        public abstract GameObject[] FindAllAffectedGameObjects(int layerMask = -1);
        protected abstract void ChangeContainers(EvvivioTexture texture, EvvivioCollider collider, int width, int height);

        public Shape(Action<CurrentPixelData> shapeChangeFunction)
        {
            this.ShapeChangeFunction = shapeChangeFunction;
        }

        /// <summary>
        /// A colour shape overwrites the colour and sets the iso value to its alpha.
        /// </summary>
        public Shape(Color32 color) : this((currentPixel) =>
        {
            currentPixel.Color = color;
            currentPixel.IsoValue = color.a;
        })
        {
        }

        /// <summary>
        /// An iso shape keeps each pixel's RGB and writes the value into both alpha and iso: 0
        /// turns (200,100,50,255) into (200,100,50,0) with iso 0.
        /// </summary>
        public Shape(byte isoValue) : this((currentPixel) =>
        {
            currentPixel.Color = new Color32(currentPixel.Color.r, currentPixel.Color.g, currentPixel.Color.b, isoValue);
            currentPixel.IsoValue = isoValue;
        })
        {
        }

        protected void ChangePixel(EvvivioTexture texture, EvvivioCollider collider, int pixelPositionX, int pixelPositionY)
        {            
            internalCurrentPixelData.Fill(pixelPositionX, pixelPositionY, collider, texture);
            ShapeChangeFunction(internalCurrentPixelData);

            if(texture != null)
            {
                texture.Pixels[pixelPositionX + pixelPositionY * texture.Width] = internalCurrentPixelData.Color;
            }
            
            if(collider != null)
            {
                collider.Pixels[pixelPositionX + pixelPositionY * collider.Width] = internalCurrentPixelData.IsoValue;
            }
        }

        /// <summary>
        /// Affected objects come from FindAllAffectedGameObjects on every layer; children are not
        /// visited.
        /// </summary>
        public void ChangeAll(Func<GameObject, bool> filter = null)
        {
            ChangeInternal(false, filter, this.FindAllAffectedGameObjects());
        }
        

        public void Change(params GameObject[] gameObjects)
        {
            ChangeInternal(false, null, gameObjects);
        }

        public void ChangeChildren(params GameObject[] gameObjects)
        {
            ChangeInternal(true, null, gameObjects);
        }

        public void Change(Func<GameObject, bool> filter, params GameObject[] gameObjects)
        {
            ChangeInternal(false, filter, gameObjects);
        }

        public void ChangeChildren(Func<GameObject, bool> filter, params GameObject[] gameObjects)
        {
            ChangeInternal(true, filter, gameObjects);
        }
        
        private void ChangeInternal(bool changeChildGameObjects, Func<GameObject, bool> filter, params GameObject[] gameObjects)
        {
            if(ShapeChangeFunction == null)
            {
                return;
            }
            
            for(var i = 0; i < gameObjects.Length; i++)
            {
                Change(gameObjects[i], changeChildGameObjects, filter);
            }
        }

        private void Change(GameObject gameObject, bool changeChildGameObjects, Func<GameObject, bool> filter = null)
        {
            // A filtered-out object returns before the child loop, so its whole subtree is skipped
            // too.
            if(filter != null && filter(gameObject) == false)
            {
                return;
            }
            
            var texture = gameObject.GetComponent<EvvivioTexture>();
            var collider = gameObject.GetComponent<EvvivioCollider>();

            if(texture != null || collider != null)
            {
                // Width and height come from the texture when present, else from the collider.
                ChangeContainers(texture, collider, texture ? texture.Width : collider.Width, texture ? texture.Height : collider.Height);
            }

            if(changeChildGameObjects)
            {
                for(var i = 0; i < gameObject.transform.childCount; i++)
                {
                    Change(gameObject.transform.GetChild(i).gameObject, changeChildGameObjects, filter);
                }
            }
        }
    }
}
