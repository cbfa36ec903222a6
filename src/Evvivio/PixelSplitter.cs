/*
 * Splits an object into one new object for each connected region of solid collider pixels.
 * ThresholdRegionFinder labels regions in the collider's byte grid. The same labels cut both the
 * collision bytes and the texture colours, so both arrays must have the collider's width and
 * height. Each fragment is a clone of this GameObject, placed at its region's centre and given
 * that region's pixels, speed and optionally a mass in proportion to its pixel count. The original
 * object is then destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evvivio {
	[RequireComponent(typeof (EvvivioCollider))]
	[RequireComponent(typeof (EvvivioTexture))]
	public class PixelSplitter : MonoBehaviour {
		public bool AllowDiagonalConnections;
		public bool TrySplitOnStart;

		/// <summary>
		/// A fragment loses its collider and splitter when both sides are at most this many pixels,
		/// or when it holds at most this many pixels.
		/// </summary>
		public int RemoveColliderPixelThreshold = 100;
		public bool DynamicMass;

		/// <summary>
		/// Rigidbody mass divided by the solid pixel count, computed at most once in Start; 0 means
		/// unknown.
		/// </summary>
		private float massPerPixel;
		private ThresholdRegionFinder<byte> regionFinder;
		private EvvivioCollider evvivioCollider;
		private EvvivioTexture evvivioTexture;
		private Rigidbody2D rigidbody;

		private void Awake() {
			evvivioCollider = GetComponent<EvvivioCollider>();
			evvivioTexture = GetComponent<EvvivioTexture>();
			rigidbody = GetComponent<Rigidbody2D>();
		}

		private void Start() {
			// For example, mass 10 over 500 solid pixels gives 0.02, so a 120-pixel fragment later
			// gets 2.4.
			if (massPerPixel == 0 && DynamicMass) {
				regionFinder = new ThresholdRegionFinder<byte>(evvivioCollider.Width, evvivioCollider.Height,
				                                               AllowDiagonalConnections,
				                                               evvivioCollider.IsoValueThreshold);
				regionFinder.MarkRegions(evvivioCollider.Pixels);
				var totalPixelCount = 0;
				foreach (var info in regionFinder.RegionInfos) {
					totalPixelCount += info.PixelCount;
				}
				if (totalPixelCount > 0 && rigidbody != null) {
					massPerPixel = rigidbody.mass / totalPixelCount;
				}
			}
			if (TrySplitOnStart) {
				Split();
			}
		}

		public List<GameObject> Split() {
			if (regionFinder == null) {
				//Lazy init in case of using Awake inside startup code
				regionFinder = new ThresholdRegionFinder<byte>(evvivioCollider.Width, evvivioCollider.Height,
				                                               AllowDiagonalConnections,
				                                               evvivioCollider.IsoValueThreshold);
			}
			// Regions are found again on every call, so edits made since Start are included.
			var regionCount = regionFinder.MarkRegions(evvivioCollider.Pixels);

			// Fewer than two regions means nothing to split, and the object stays.
			if (regionCount <= 1) {
				return new List<GameObject>();
			}
			return CreateFragments();
		}

		/// <summary>
		/// Splits both pixel arrays by region, places each fragment at its region's centre, then
		/// destroys this object. The offset is that centre minus the image centre: on a
		/// 100-pixel-wide collider, a region with MinX 70 and width 20 sits at 70 + 10 - 50 = 30
		/// pixels, so 0.3 local units at 100 per unit.
		/// </summary>
		private List<GameObject> CreateFragments() {
			var regionInfos = regionFinder.RegionInfos;
			var colliderRegions = RegionFinder<byte>.SplitRegions(evvivioCollider.Pixels, regionInfos,
			                                                      evvivioCollider.Width, evvivioCollider.Height,
			                                                      regionFinder.Regions);
			var pixelRegions = RegionFinder<Color32>.SplitRegions(evvivioTexture.Pixels, regionInfos,
			                                                      evvivioCollider.Width, evvivioCollider.Height,
			                                                      regionFinder.Regions);
			var fragments = new List<GameObject>();
			for (int i = 0; i < colliderRegions.Length; i++) {
				var colliderRegion = colliderRegions[i];
				var pixelRegion = pixelRegions[i];
				var xPixels = colliderRegion.Info.MinX + colliderRegion.Info.Width/2f - evvivioCollider.Width/2f;
				var yPixels = colliderRegion.Info.MinY +
				              colliderRegion.Info.Height/2f - evvivioCollider.Height/2f;
				// Pixels become local units through the collider's PixelsPerUnit.
				var worldPosition = transform.TransformPoint(new Vector3(xPixels/evvivioCollider.PixelsPerUnit, yPixels/evvivioCollider.PixelsPerUnit, 0));
				fragments.Add(CreateFragment(worldPosition, colliderRegion, pixelRegion));
			}
			Destroy(gameObject);
			return fragments;
		}

		protected virtual GameObject CreateFragment(Vector3 position, RegionFinder<byte>.Region colliderRegion,
		                                            RegionFinder<Color32>.Region pixelRegion) {
			// The clone copies every component; TrySplitOnStart is turned off so the fragment does
			// not split again on its own Start.
			var fragment = Instantiate(gameObject, position, transform.rotation);
			var fragmentCollider = fragment.GetComponent<EvvivioCollider>();
			var fragmentTexture = fragment.GetComponent<EvvivioTexture>();
			var fragmentSplitter = fragment.GetComponent<PixelSplitter>();
			fragmentSplitter.TrySplitOnStart = false;
			var fragmentRigidbody = fragment.GetComponent<Rigidbody2D>();
			if (fragmentRigidbody) {
				if (DynamicMass) {
					// Without a known massPerPixel the fragment keeps the mass copied from this
					// object.
					fragmentRigidbody.mass = massPerPixel > 0
					                         ? massPerPixel*colliderRegion.Info.PixelCount
					                         : fragment.GetComponent<Rigidbody2D>().mass;
				}
				fragmentRigidbody.velocity = rigidbody.velocity;
				fragmentRigidbody.angularVelocity = rigidbody.angularVelocity;
			}

			// Each fragment gets its region's arrays; the texture call passes the fragment's own
			// texture so the new one keeps its filter mode.
			fragmentCollider.SetPixels(colliderRegion.Data, colliderRegion.Info.Width, colliderRegion.Info.Height);
			fragmentTexture.SetPixels(pixelRegion.Data, pixelRegion.Info.Width, pixelRegion.Info.Height,
			                          fragmentTexture.Texture);

			// Remove collider
			if ((colliderRegion.Info.Width <= RemoveColliderPixelThreshold && colliderRegion.Info.Height <= RemoveColliderPixelThreshold) || colliderRegion.Info.PixelCount <= RemoveColliderPixelThreshold) {
				Destroy(fragmentSplitter);
				Destroy(fragmentCollider);
			}
			return fragment;
		}
	}
}
