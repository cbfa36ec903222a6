using UnityEngine;

namespace Evvivio.Pooling {
	/// <summary>
	/// A simple component that puts a game object pool on the scene
	/// </summary>
	public class GameObjectPoolComponent : MonoBehaviour {
		public string Name;
		public int MaxCapacity = 100;
		public GameObject Prefab;

		public GameObjectPool Pool { get; private set; }

		/// <summary>
		/// Registers the pool by Name in Awake, so ObjectPool.Get with that name only works after
		/// this object has woken.
		/// </summary>
		private void Awake() {
			Pool = new GameObjectPool(Name, Prefab, MaxCapacity);
			DontDestroyOnLoad(this);
		}
	}
}
