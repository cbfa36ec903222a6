using UnityEngine;
using System.Collections;

namespace Evvivio.Samples.TopDown
{
	/// <summary>
	/// Base class for objects that fade over time
	/// </summary>
	public class Fader : MonoBehaviour
	{
		// -- Public --
		public bool FadeOnStartup = true;

		public float StartDelay;

		public float Duration = 1f;



		// -- Private --
		private float remaining;

		private bool isFading;



		// -- Unity --
		private IEnumerator Start()
		{
			// remaining is reset here, so a Fade call made before Start still runs for the full
			// Duration.
			remaining = Duration;

			if (FadeOnStartup)
			{
				if (StartDelay > 0f)
				{
					yield return new WaitForSeconds(StartDelay);
				}

				Fade();
			}
		}



		/// <summary>
		/// Initiates the fade
		/// </summary>
		public virtual void Fade()
		{
			isFading = true;
		}



		// -- Unity --
		private void Update()
		{
			if (!isFading)
			{
				return;
			}

			remaining -= Time.deltaTime;

			if (remaining <= 0f)
			{
				// The object is destroyed as soon as remaining reaches zero, so HandleFade never
				// receives 0.
				Destroy(gameObject);
			}	
			else
			{
				// Progress falls from just under 1 toward 0. For example, Duration 2 and remaining
				// 0.5 give 0.25.
				HandleFade(remaining / Duration);
			}	
		}



		/// <summary>
		/// Called per frame while updating
		/// </summary>
		protected virtual void HandleFade(float progress)
		{}

	}

}
