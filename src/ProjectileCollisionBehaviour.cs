/*
 * Passes this object's 2D collisions to the assigned ProjectileAmmoCollision through OnHit, if one
 * is set.
 */
using UnityEngine;
using Evvivio.Shapes;

public class ProjectileCollisionBehaviour : MonoBehaviour {

	public ProjectileAmmoCollision projectile;

	void OnCollisionEnter2D(Collision2D other) {
		Debug.Log ("On collision");
		if (projectile) {
			projectile.OnHit (this);
		}
	}

}
