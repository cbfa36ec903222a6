using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Ammo", menuName = "Ammo/Projectile: Collision", order = 10)] 

public class ProjectileAmmoCollision : ProjectileAmmo
{
    public GameObject ImpactEffect;
    public float ExplosionForce = 20;
    public float ExplosionRadius = 100;
    public int DestructionPixelRadius = 5;

    public void OnHit(ProjectileCollisionBehaviour projectile)
    {
        // The coroutine runs on the projectile that hit, which is active now, because a
        // ScriptableObject cannot start coroutines; the asset is shared, so no shooter is kept.
        projectile.StartCoroutine(Logic(projectile.gameObject));
    }

    private IEnumerator Logic(GameObject projectile)
    {
        Debug.Log("Projectile hit");

        Destroy(projectile);

        // Reading the transform after Destroy works because Destroy only takes effect at the end
        // of the frame.
        GameObject Impact = Instantiate(ImpactEffect, projectile.gameObject.transform.position, projectile.gameObject.transform.rotation);

        // The impact effect lives half a second before it is removed; the engine removes it, as
        // this coroutine ends with the projectile.
        Destroy(Impact, 0.5f);
        yield break;
    }
}
