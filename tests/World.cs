using System;
using System.Linq;
using Evvivio;
using StandIn;
using UnityEngine;

/// <summary>
/// Builds test scenes the way a scene file holds them: objects and fields first, then they wake.
/// </summary>
static class World {
	public static void Load(Action build) {
		Host.Reset();
		Host.AddScene("Test", build);
		Host.LoadScene("Test");
	}

	public static GameObject Add(string name, Vector3 position, params Type[] components) {
		var go = new GameObject(name, components);
		go.transform.position = position;
		return go;
	}

	public static Texture2D Solid(int width, int height, byte alpha = 255) {
		var texture = new Texture2D(width, height);
		texture.SetPixels32(Enumerable.Repeat(new Color32(200, 100, 50, alpha), width * height).ToArray());
		return texture;
	}

	/// <summary>
	/// A pixel object: EvvivioTexture and EvvivioCollider set up from the texture.
	/// </summary>
	public static GameObject Pixels(string name, Vector3 position, Texture2D texture, ColliderType type = ColliderType.PolygonCollider2D) {
		var go = Add(name, position, typeof(EvvivioTexture), typeof(EvvivioCollider));
		go.GetComponent<EvvivioTexture>().SetTexture(texture);
		var collider = go.GetComponent<EvvivioCollider>();
		collider.ColliderType = type;
		collider.Texture = texture;
		return go;
	}

	public static void Audio() {
		Add("AudioManager", Vector3.zero, typeof(AudioManager)).GetComponent<AudioManager>().Clips =
			Enum.GetNames(typeof(AudioManager.Sounds)).Select(n => AudioClip.Create(n, 1, 1, 44100, false)).ToArray();
	}

	public static bool Played(string soundPrefix) {
		return Host.Log.Any(line => line.StartsWith("Sound " + soundPrefix));
	}
}
