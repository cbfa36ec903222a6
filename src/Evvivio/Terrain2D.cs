using UnityEngine;
using System;

namespace Evvivio
{
	[ExecuteInEditMode]
	public class Terrain2D : MonoBehaviour
	{

		#region Serialized fields

		[SerializeField, HideInInspector]
		int lastLayer = -1;

		[SerializeField, HideInInspector]
		GameObject proxyGO;

		[SerializeField, HideInInspector]
		Material material;

		[SerializeField, HideInInspector]
		Material backMaterial;

		[SerializeField, HideInInspector]
		PhysicsMaterial2D physicsMaterial;

		[SerializeField, HideInInspector]
		TerrainBlock[] blocks;

		[SerializeField, HideInInspector]
		int blocksX;

		[SerializeField, HideInInspector]
		int blocksY;

		[SerializeField, HideInInspector]
		int sortingLayerId;

		[SerializeField, HideInInspector]
		int smoothPathAngleThreshold;

		[SerializeField, HideInInspector]
		NormalAccuracy normalAccuracy = NormalAccuracy.Normal;

		[SerializeField, HideInInspector]
		int blockSize = 64;

		[SerializeField, HideInInspector]
		int sortingOrder = -1;

		[SerializeField, HideInInspector]
		byte isoValueThreshold = 128;

		[SerializeField, HideInInspector]
		float pixelsPerUnit = 100;

		[SerializeField, HideInInspector]
		int optimizePathAngleThreshold = 5;

		[SerializeField, HideInInspector]
		int reduceResolutionTimes = 1;

		#endregion //Serialized fields

		#region Blocks properties

		public TerrainBlock[] Blocks { get { return blocks; } private set { blocks = value; } }
		public int BlocksX { get { return blocksX; } private set { blocksX = value; } }
		public int BlocksY { get { return blocksY; } private set { blocksY = value; } }

		#endregion //Blocks properties

		#region Visualization properties

		public int SortingOrder
		{
			get { return sortingOrder; }
			set
			{
				// Setting the same value again is skipped, so nothing is written to the block
				// renderers.
				if (sortingOrder == value)
				{
					return;
				}

				sortingOrder = value;

				foreach (var block in Blocks)
				{
					if (block.FrontTexture)
					{ //set the sortingOrder on the gameobject also, so the editor doesnt show that it changed
						// The value is written to each renderer and not only stored here, so the
						// blocks match what the terrain reports.
						block.FrontTexture.gameObject.GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
					}
					if (block.BackTexture)
					{ //set the sortingOrder on the gameobject also, so the editor doesnt show that it changed
						block.BackTexture.gameObject.GetComponent<SpriteRenderer>().sortingOrder = sortingOrder - 1;
					}
				}
			}
		}

		public int SortingLayerId
		{
			get { return sortingLayerId; }
			set
			{
				if (sortingLayerId == value)
				{
					return;
				}

				sortingLayerId = value;

				foreach (var block in Blocks)
				{
					if (block.FrontTexture)
					{ //set the sortingLayerId on the gameobject also, so the editor doesnt show that it changed
						block.FrontTexture.gameObject.GetComponent<SpriteRenderer>().sortingLayerID = sortingLayerId;
					}
					if (block.BackTexture)
					{ //set the sortingLayerId on the gameobject also, so the editor doesnt show that it changed
						block.BackTexture.gameObject.GetComponent<SpriteRenderer>().sortingLayerID = sortingLayerId;
					}
				}
			}
		}

		#endregion //Visualization properties

		#region Collider properties

		public byte IsoValueThreshold
		{
			get { return isoValueThreshold; }
			set
			{
				if (isoValueThreshold == value)
				{
					return;
				}

				isoValueThreshold = value;

				foreach (var block in Blocks)
				{
					block.Collider.IsoValueThreshold = isoValueThreshold;
				}
			}
		}

		public NormalAccuracy NormalAccuracy
		{
			get { return normalAccuracy; }
			set
			{
				if (normalAccuracy == value)
				{
					return;
				}

				normalAccuracy = value;

				foreach (var block in Blocks)
				{
					block.Collider.NormalAccuracy = normalAccuracy;
				}
			}
		}

		public int BlockSize
		{
			get { return blockSize; }
			set
			{
				if (blockSize == value)
				{
					return;
				}

				blockSize = value;

				// A new block size changes the block grid, so the terrain is rebuilt through the
				// generator rather than the existing blocks being patched.
				GenerateWithGenerator();
			}
		}

		public PhysicsMaterial2D PhysicsMaterial
		{
			get { return physicsMaterial; }
			set
			{
				if (physicsMaterial == value)
				{
					return;
				}

				physicsMaterial = value;

				foreach (var block in Blocks)
				{
					block.Collider.Material = physicsMaterial;
				}
			}
		}

		public float PixelsPerUnit
		{
			get { return pixelsPerUnit; }
			set
			{
				if (pixelsPerUnit == value)
				{
					return;
				}

				// Block positions are in world units, so they scale by the old value over the new.
				var scale = pixelsPerUnit / value;
				pixelsPerUnit = value;

				foreach (var block in Blocks)
				{
					block.Collider.PixelsPerUnit = pixelsPerUnit;
					block.Collider.UpdateNativeCollider(); //regenerate the collider
					block.FrontTexture.PixelsPerUnit = pixelsPerUnit;
					block.FrontTexture.transform.localPosition *= scale;
					if (block.BackTexture)
					{
						block.BackTexture.PixelsPerUnit = pixelsPerUnit;
						block.BackTexture.transform.localPosition *= scale;
					}
				}
			}
		}

		public int OptimizePathAngleThreshold
		{
			get { return optimizePathAngleThreshold; }
			set
			{
				if (optimizePathAngleThreshold == value)
				{
					return;
				}

				optimizePathAngleThreshold = value;

				foreach (var block in Blocks)
				{
					// Changing a generation setting does not rebuild the collider by itself. That
					// is why UpdateNativeCollider is called straight after.
					block.Collider.ColliderGenerationSettings.OptimizePathAngleThreshold = optimizePathAngleThreshold;
					block.Collider.UpdateNativeCollider(); //regenerate the collider
				}
			}
		}

		public int ReduceResolutionTimes
		{
			get { return reduceResolutionTimes; }
			set
			{
				if (reduceResolutionTimes == value)
				{
					return;
				}

				reduceResolutionTimes = value;

				foreach (var block in Blocks)
				{
					block.Collider.ColliderGenerationSettings.ReduceResolutionTimes = reduceResolutionTimes;
					block.Collider.UpdateNativeCollider(); //regenerate the collider
				}
			}
		}

		public int SmoothPathAngleThreshold
		{
			get { return smoothPathAngleThreshold; }
			set
			{
				if (smoothPathAngleThreshold == value)
				{
					return;
				}

				smoothPathAngleThreshold = value;

				foreach (var block in Blocks)
				{
					block.Collider.ColliderGenerationSettings.SmoothPathAngleThreshold = smoothPathAngleThreshold;
					block.Collider.UpdateNativeCollider(); //regenerate the collider
				}
			}
		}

		#endregion //Collider properties

		#region Material properties

		public Material Material
		{
			get { return material; }
			set
			{
				if (material == value)
				{
					return;
				}

				material = value;

				UpdateMaterials();
			}
		}

		public Material BackMaterial
		{
			get { return backMaterial; }
			set
			{
				if (backMaterial == value)
				{
					return;
				}

				backMaterial = value;

				UpdateMaterials();
			}
		}

		#endregion Material properties

		#region Unity Messages

		void Update()
		{
			//layer might have been changed in the editor, so we need to update it
			if (lastLayer != gameObject.layer)
			{
				ChangeChildLayers();
			}
		}

		#endregion //Unity Messages

		#region Methods

		void ChangeChildLayers()
		{
			// The new layer is stored first, so the update runs only once per change.
			lastLayer = gameObject.layer;

			if (proxyGO)
			{ //even the proxy go needs to change layer...
				proxyGO.layer = lastLayer;

				//changed the layer of all children
				foreach (Transform childTransform in proxyGO.transform)
				{
					childTransform.gameObject.layer = lastLayer;
				}
			}
		}

		/// <summary>
		/// Updates the materials of the renderers to reflect the terrain's materials.
		/// </summary>
		void UpdateMaterials()
		{
			// This can run before Generate, when there are no blocks yet.
			if (Blocks == null)
			{
				return;
			}

			foreach (var block in Blocks)
			{
				// Every block is given a front texture by Generate, so no null check is needed
				// here. Only the back texture is optional.
				block.FrontTexture.gameObject.GetComponent<Renderer>().sharedMaterial = material;

				if (block.BackTexture)
				{
					block.BackTexture.gameObject.GetComponent<Renderer>().sharedMaterial = backMaterial == null ? material : backMaterial;
				}
			}
		}

		void Awake()
		{
			//when restarting the game with this go, it was not aligned with a pixel... not sure why, something to do with sprite renderers maybe?
			transform.position = new Vector3(
				(float)Math.Round(transform.position.x, 2),
				(float)Math.Round(transform.position.y, 2),
				transform.position.z);
		}

		protected virtual void OnDestroy()
		{
			if (proxyGO != null)
			{
				// Destroying the proxy also removes every block object under it.
				DestroyImmediate(proxyGO);
			}
		}

		/// <summary>
		/// Generates Terrain2D with the components Terrain2DGenerator.
		/// </summary>
		public void GenerateWithGenerator()
		{
			// Without a Terrain2DGenerator on the same object, nothing is rebuilt and only an
			// error is logged.
			Terrain2DGenerator generator = GetComponent<Terrain2DGenerator>();

			if (generator)
			{
				generator.Generate();
			}
			else
			{
				Debug.LogError("Terrain2D component needs a Terrain2D Generator component.");
			}
		}

		public void Generate(int width, int height, bool generateBackground)
		{
			// Generate removes the previous proxy and every block first, so calling it twice never
			// leaves two sets of children.
			Clear();

			proxyGO = new GameObject("Terrain2D.ProxyGO");
			proxyGO.layer = gameObject.layer;
			// NotEditable is set on generated objects so they can't be changed by hand in the
			// inspector. This terrain rewrites them whenever its properties change.
			proxyGO.hideFlags = HideFlags.NotEditable;

			proxyGO.transform.parent = transform;
			proxyGO.transform.localPosition = Vector3.zero;

			// Ceiling keeps the partial edge strip as its own block. For example, width 150 with
			// BlockSize 64 gives 3 blocks across, and the last one holds 22 columns.
			blocksX = (int)Math.Ceiling(width / (float)BlockSize);
			blocksY = (int)Math.Ceiling(height / (float)BlockSize);

			blocks = new TerrainBlock[blocksX * blocksY];

			for (int y = 0; y < blocksY; ++y)
			{
				for (int x = 0; x < blocksX; ++x)
				{
					// Blocks are stored row-major, so block (x, y) is at index x + y * blocksX.
					// Code that reads Blocks must use the same layout.
					var block = Blocks[x + y * blocksX] = new TerrainBlock();

					//not all blocks are the same size, one at least will have different dimensions.
					//this is because block does not have the dimensions of the terrain
					//we have to account for the remainder data.
					//if the block size do not evenly divide the (width,height) (which most likely is the case)
					var dataWidth = Mathf.Min(BlockSize, width - x * BlockSize);
					// Min clips the last row or column to the pixels that are left. With height
					// 150 and BlockSize 64, the block at y = 2 gets 150 - 128 = 22 rows, and every
					// other block gets the full 64.
					var dataHeight = Mathf.Min(BlockSize, height - y * BlockSize);

					block.PixelArea = new Rect(
						x * BlockSize,
						y * BlockSize,
						dataWidth,
						dataHeight);

					// Each block is placed at its own centre, relative to the centre of the whole
					// terrain, at PixelsPerUnit pixels per world unit. With width 150 and 100, the
					// block at x = 2 sits at -0.75 + (128 + 11) / 100 = 0.64 units.
					var position = new Vector2(
						-width / PixelsPerUnit / 2f + (x * BlockSize + dataWidth / 2f) / PixelsPerUnit,
						-height / PixelsPerUnit / 2f + (y * BlockSize + dataHeight / 2f) / PixelsPerUnit);

					if (generateBackground)
					{ //we are generating the background unlit pass
						var goBack = new GameObject(string.Format("Terrain2D.Block({0}, {1}).Back", x, y), typeof(EvvivioTexture));
						goBack.layer = gameObject.layer;
						goBack.hideFlags = HideFlags.NotEditable;

						goBack.transform.parent = proxyGO.transform;
						goBack.transform.localPosition = position;

						var textureBack = goBack.GetComponent<EvvivioTexture>();

						//set the material and sorting order of the sprite renderer
						goBack.GetComponent<Renderer>().sharedMaterial = backMaterial == null ? material : backMaterial;
						// The background draws one step behind the front sprite in the same
						// sorting layer. The SortingOrder setter keeps this offset of -1.
						goBack.GetComponent<SpriteRenderer>().sortingOrder = sortingOrder - 1;
						goBack.GetComponent<SpriteRenderer>().sortingLayerID = sortingLayerId;

						block.BackTexture = textureBack;

						textureBack.PixelsPerUnit = PixelsPerUnit;
					}

					//we are generating the front lit pass
					var go = new GameObject(string.Format("Terrain2D.Block({0}, {1}).Front", x, y), typeof(EvvivioTexture), typeof(EvvivioCollider));
					go.layer = gameObject.layer;
					go.hideFlags = HideFlags.NotEditable;

					go.transform.parent = proxyGO.transform;
					go.transform.localPosition = position;

					//set the sorting order of the sprite renderer
					go.GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
					go.GetComponent<SpriteRenderer>().sortingLayerID = sortingLayerId;

					var texture = go.GetComponent<EvvivioTexture>();
					texture.PixelsPerUnit = PixelsPerUnit;
					texture.GetComponent<Renderer>().sharedMaterial = Material;
					block.FrontTexture = texture;

					var collider = go.GetComponent<EvvivioCollider>();

					//set the default values (we are not going to have a PixelTexture to share a collision pixels)
					collider.ShareCollisionPixelsUntilDirty = false;
					collider.Material = PhysicsMaterial;
					collider.NormalAccuracy = NormalAccuracy;
					collider.IsoValueThreshold = IsoValueThreshold;
					collider.PixelsPerUnit = PixelsPerUnit;

					//These properties directly feed the native collider generation.
					//All pixel textures should have the same values for the native generation,
					//since the same code is used for the collider generation.
					collider.ColliderGenerationSettings.OptimizePathAngleThreshold = OptimizePathAngleThreshold;
					collider.ColliderGenerationSettings.ReduceResolutionTimes = ReduceResolutionTimes;
					collider.ColliderGenerationSettings.SmoothPathAngleThreshold = SmoothPathAngleThreshold;

					block.Collider = collider;
				}
			}
		}

		public void Clear()
		{
			// The array is dropped together with the proxy, so Blocks never points at destroyed
			// objects.
			Blocks = null;
			DestroyImmediate(proxyGO);
		}

		#endregion //Methods
	}
}
