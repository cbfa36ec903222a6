using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads a scene once the screen has had FadeDuration seconds to fade out.
/// </summary>
public class SceneController : MonoBehaviour {

	public float FadeDuration = 1f;

	private bool isFading;

	public void FadeAndLoadScene (string sceneName) {
		if (!isFading) {
			StartCoroutine (FadeAndLoad (sceneName));
		}
	}

	private IEnumerator FadeAndLoad (string sceneName) {
		isFading = true;
		yield return new WaitForSeconds (FadeDuration);
		SceneManager.LoadScene (sceneName);
	}
}
