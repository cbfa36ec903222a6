/*
 * Throws a copy of the ammo's projectile from the holder's throw point, then runs the ammo's start
 * hook.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Weapon", menuName = "Weapons/Weapon: Thrown", order = 2)]
public class WeaponThrown : Weapon
{
    public ProjectileAmmo Ammo;
    public float LaunchForce = 20;
    private float timestamp;
    private float cooldown = 0.5f;
    protected override void FireInternal(WeaponHolder owner)
    {
        // The timestamp lives on the shared asset, so all holders using it share one cooldown. A
        // throw at 2.0 seconds blocks throws until 2.5.
        if (Time.time < timestamp)
            return;

        timestamp = Time.time + cooldown;

        Rigidbody2D clone = Instantiate(Ammo.Projectile, owner.throwTransform.position, Quaternion.identity);
        // Converting to a 2D velocity drops the z part of forward.
        clone.velocity = LaunchForce * owner.throwTransform.forward;

        Ammo.OnStart(owner, clone.gameObject);
        AudioManager.Play(AudioManager.Sounds.WEAPON_THROWN_1);
    }
}
