/*
 * Pools instances of one prefab under a name in the registry that ObjectPool's static Get and
 * Release search. Released objects are hidden from the hierarchy and deactivated, and reused ones
 * are shown and activated again. PoolRelease and PoolReset are sent to the object and its parents.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evvivio.Pooling {
	public class GameObjectPool : ObjectPool<GameObject> {
		private readonly GameObject prefab;

		public GameObjectPool(string name, GameObject prefab, int maxCapacity) {
			this.maxCapacity = maxCapacity;
			this.prefab = prefab;

			// Dictionary.Add throws if a pool with this name is already registered.
			ObjectPool<GameObject>.existingPools.Add(name, this);
		}

		protected override void Reset(GameObject result) {
			result.hideFlags = HideFlags.None;
			result.SetActive(true);
			result.SendMessageUpwards("PoolReset", SendMessageOptions.DontRequireReceiver);
		}
		
		protected override GameObject Create() {
			return Object.Instantiate(prefab);
		}

		protected override void Release(GameObject what) {
			what.hideFlags = HideFlags.HideInHierarchy;
			// The message goes out before deactivation, and Reset activates before sending, so
			// receivers run on an active object in both cases.
			what.SendMessageUpwards("PoolRelease", SendMessageOptions.DontRequireReceiver);
			
			what.SetActive(false);
		}

		protected override void Destroy(GameObject what) {
			Object.Destroy(what);
		}

		protected override bool IsDestroyed(GameObject what) {
			// A destroyed object compares equal to null.
			return what == null;
		}
	}
}
