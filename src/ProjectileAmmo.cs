/*
 * Ammo asset holding a projectile body and a hook run on firing.
 */
using UnityEngine;

public abstract class ProjectileAmmo : ScriptableObject
{
    public Rigidbody2D Projectile;

    public virtual void OnStart(WeaponHolder owner, GameObject projectile)
    {
    }

}
