using UnityEngine;

/// <summary>
/// Where a player's weapons fire from; weapon assets run their coroutines on it.
/// </summary>
public class WeaponHolder : MonoBehaviour {

	public Transform ShootTransform;
	public Transform throwTransform;

}
