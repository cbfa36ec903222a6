/*
 * Mine weapon. Firing places a mine at the holder's position, waits Countdown seconds on a
 * coroutine run by the holder, then removes the mine and spawns an impact effect there.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "Weapon", menuName = "Weapons/Weapon: Dropped", order = 1)]
public class WeaponDropped : Weapon
{
    public GameObject Mine;
    public GameObject ImpactEffect;
    public float Countdown = 5f;
    public float ExplosionForce = 20;
    public float ExplosionRadius = 100;
    public int DestructionPixelRadius = 5;

    protected override void FireInternal(WeaponHolder owner)
    {
        owner.StartCoroutine(Drop(owner));
    }

    private IEnumerator Drop(WeaponHolder owner)
    {
        // The mine appears where the holder stands, not at a muzzle or throw point.
        var mine = Instantiate(Mine, owner.gameObject.transform.position, owner.gameObject.transform.rotation);

        yield return new WaitForSeconds(Countdown);
        Destroy(mine);

        // The mine's transform is still readable because Destroy is deferred to the end of the
        // frame.
        GameObject Impact = Instantiate(ImpactEffect, mine.gameObject.transform.position, mine.gameObject.transform.rotation);

        // Removed by the engine after half a second, even if the owner is gone by then.
        Destroy(Impact, 0.5f);
    }
}
