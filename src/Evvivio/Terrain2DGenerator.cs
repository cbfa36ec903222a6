/*
 * Base for components that build content for the required Terrain2D, fetched once in Awake.
 */
using UnityEngine;

namespace Evvivio {
  [RequireComponent(typeof(Terrain2D))]
  public abstract class Terrain2DGenerator : MonoBehaviour {
    protected Terrain2D terrain2D;

    protected virtual void Awake() {
      terrain2D = GetComponent<Terrain2D>();
    }

    public abstract void Generate();
  }
}
