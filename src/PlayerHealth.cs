/*
 * MonoBehaviour whose TakeDamage subtracts damage from Health, which starts at 100, and records
 * who dealt it.
 */
using UnityEngine;

public class PlayerHealth : MonoBehaviour {

	public int Health = 100;
	public PlayerController LastAttacker;

	public void TakeDamage (int damage, PlayerController attacker) {
		Health -= damage;
		LastAttacker = attacker;
	}
}
