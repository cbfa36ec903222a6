using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Ammo", menuName = "Ammo/Projectile: Collision", order = 10)] 

public class ProjectileAmmoCollision : ProjectileAmmo
{
    public GameObject ImpactEffect;
    private WeaponHolder owner;
    public float ExplosionForce = 20;
    public float ExplosionRadius = 100;
    public int DestructionPixelRadius = 5;

    public override void OnStart(WeaponHolder owner, GameObject projectile)
    {
        // Stored on the asset, so the last caller's owner is the one used by every later hit.
        this.owner = owner;
    }

    public void OnHit(ProjectileCollisionBehaviour projectile)
    {
        // The coroutine runs on the owner's MonoBehaviour because a ScriptableObject cannot start
        // coroutines; with no owner the hit does nothing.
        if (owner)
            owner.StartCoroutine(Logic(projectile.gameObject));
    }

    private IEnumerator Logic(GameObject projectile)
    {
        Debug.Log("Projectile hit");

        Destroy(projectile);

        // Reading the transform after Destroy works because Destroy only takes effect at the end
        // of the frame.
        GameObject Impact = Instantiate(ImpactEffect, projectile.gameObject.transform.position, projectile.gameObject.transform.rotation);

        // The impact effect lives half a second before it is removed.
        yield return new WaitForSeconds(0.5f);
        Destroy(Impact);
    }
}
