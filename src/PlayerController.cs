using UnityEngine;

/// <summary>
/// The player an attack is credited to in PlayerHealth.TakeDamage.
/// </summary>
public class PlayerController : MonoBehaviour {
}
