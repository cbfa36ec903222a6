/*
 * Reuses objects through named pools held in a static registry, one registry for each item type.
 * Subclasses define how items are created, reset, released, destroyed and recognised as destroyed.
 * Get takes the oldest queued item or creates one, then runs the optional callback before Reset.
 * Release queues items up to maxCapacity. Unknown names throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;

namespace Evvivio.Pooling {
	/// <summary>
	/// A simple object pool to reuse instantiated gameobjects
	/// </summary>
	public abstract class ObjectPool<T> {
		/// <summary>
		/// Static in a generic class, so pools of different item types never share this dictionary.
		/// </summary>
		protected static Dictionary<string, ObjectPool<T>> existingPools = new Dictionary<string, ObjectPool<T>>();
		private readonly Queue<T> content = new Queue<T>();

		protected int maxCapacity = 100;

		protected abstract void Reset(T result);
		
		protected abstract void Release(T result);

		protected ObjectPool() {}

		public static T Get(string name, Action<T> beforeReset = null) {
			var pool = GetPool(name);
			return pool.Get(beforeReset);
		}

		public static void Release(string name, T what) {
			var pool = GetPool(name);
			pool.Set(what);
		}

		private static ObjectPool<T> GetPool(string name) {
			ObjectPool<T> pool;
			if (!existingPools.TryGetValue(name, out pool)) {
				throw new InvalidOperationException("Manager '"+ name + "' not registered");
			}
			return pool;
		}

		private T Get(Action<T> beforeReset = null) {
			T result;
			// Objects destroyed while queued, such as with the scene they were in, are dropped.
			while (content.Count > 0 && IsDestroyed(content.Peek())) {
				content.Dequeue();
			}
			if (content.Count == 0) {
				result = Create();
			} else {
				result = content.Dequeue();
			}
			if (beforeReset != null) {
				beforeReset(result);
			}
			Reset(result);

			return result;
		}

		private void Set(T what) {
			// With a capacity of 100 and 100 items queued, the next returned item is destroyed
			// rather than queued.
			if (content.Count == maxCapacity) {
				Destroy(what);
			}
			else {
				content.Enqueue(what);
				Release(what);
			}
		}
		
		protected abstract T Create();
		protected abstract void Destroy(T what);
		protected abstract bool IsDestroyed(T what);
	}
}
