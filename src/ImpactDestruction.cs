/*
 * A trigger that damages any collider with a "Player" physics material and applies a Circle of
 * radius impactRadius, centred here, to what it hits and to its own children. It does this only
 * while its CircleCollider2D stays enabled, which Start limits to three end-of-frame waits.
 */
using UnityEngine;
using System.Collections;
using Evvivio.Shapes;

public class ImpactDestruction : MonoBehaviour {

	public float impactRadius = 1f;

	void Start () {

		StartCoroutine(DisableTrigger(gameObject));

	}

	void OnTriggerEnter2D(Collider2D other) {

        // Checking the material first skips colliders with no shared material before reading its
        // name.
        if (other.sharedMaterial && other.sharedMaterial.name == "Player")
		{
			Debug.Log("Giving damage to player " + other.name);
			other.GetComponent<PlayerHealth> ().TakeDamage (100, null);

		    AudioManager.Play(AudioManager.Sounds.HUMAN_HIT_1);
		}

		Circle destruction = new Circle (impactRadius, transform.position);
		destruction.Change(other.transform.gameObject);
		destruction.ChangeChildren (gameObject);
		Debug.Log ("Killing impact");
		
	}

	private IEnumerator DisableTrigger(GameObject owner) {

		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		GetComponent<CircleCollider2D> ().enabled = false;
	}
}
