using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Fades the screen out over FadeDuration, then loads the scene.
/// </summary>
public class SceneController : MonoBehaviour {

	public float FadeDuration = 1f;
	// Optional full-screen image whose alpha goes from 0 to 1 while fading.
	public Image FadeImage;

	private bool isFading;

	public void FadeAndLoadScene (string sceneName) {
		if (!isFading) {
			StartCoroutine (FadeAndLoad (sceneName));
		}
	}

	private IEnumerator FadeAndLoad (string sceneName) {
		isFading = true;
		for (float t = 0f; t < FadeDuration; t += Time.deltaTime) {
			if (FadeImage) {
				Color colour = FadeImage.color;
				colour.a = t / FadeDuration;
				FadeImage.color = colour;
			}
			yield return null;
		}
		SceneManager.LoadScene (sceneName);
	}
}
