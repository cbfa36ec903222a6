using UnityEngine;

/// <summary>
/// Plays the game's sounds through the scene's AudioManager; Clips holds one clip per Sounds
/// value, in the enum's order.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour {

	public enum Sounds {
		HUMAN_HIT_1, HUMAN_HIT_2, HUMAN_HIT_3,
		IMPACT_DAMAGE_1, IMPACT_DAMAGE_2, IMPACT_DAMAGE_3,
		LASER_TYPE_1, LASER_TYPE_2, LASER_TYPE_3,
		EXPLOSION_1, EXPLOSION_2, EXPLOSION_3,
		WEAPON_THROWN_1
	}

	public AudioClip[] Clips;

	public static void Play (Sounds sound) {
		AudioManager manager = FindObjectOfType<AudioManager> ();
		manager.GetComponent<AudioSource> ().PlayOneShot (manager.Clips [(int)sound]);
	}
}
