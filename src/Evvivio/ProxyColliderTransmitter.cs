/*
 * Forwards 2D trigger enter, stay and exit events to the CustomCollider in Target, and on each
 * physics step clears its own Rigidbody2D motion and resets its local position so it stays pinned
 * to its parent.
 */
using UnityEngine;

namespace Evvivio
{
    [AddComponentMenu("")]
    public class ProxyColliderTransmitter : MonoBehaviour
    {
        public CustomCollider Target;

        private Rigidbody2D rb2D;

        private void Start()
        {
            // Cached once, because FixedUpdate uses a Rigidbody2D on this same object.
            rb2D = GetComponent<Rigidbody2D>();
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            Target.OnTransmitterTriggerEnter2D(collider);
        }

        private void OnTriggerStay2D(Collider2D collider)
        {
            Target.OnTransmitterTriggerStay2D(collider);
        }

        private void OnTriggerExit2D(Collider2D collider)
        {
            Target.OnTransmitterTriggerExit2D(collider);
        }

        private void FixedUpdate()
        {
            rb2D.velocity = Vector2.zero;
            rb2D.angularVelocity = 0f;
            transform.localPosition = Vector3.zero;
        }
    }
}
