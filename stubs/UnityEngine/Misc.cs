// Stand-in for the Unity engine, not the real one: attributes (no effect), Debug, Application,
// Input, Time, audio that prints the clip it plays, UnityEngine.UI's Image and Text, and
// SceneManager. Nothing is drawn or heard.
using System;
using StandIn;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute {
		public string fileName { get; set; }
		public string menuName { get; set; }
		public int order { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute {
		internal readonly Type[] Types;
		public RequireComponent(Type type) { Types = new[] { type }; }
	}

	[Flags]
	public enum HideFlags {
		None = 0,
		HideInHierarchy = 1,
		NotEditable = 8
	}

	public enum SendMessageOptions {
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public static class Debug {
		/// <summary>
		/// A null message throws here; Unity logs it as Null.
		/// </summary>
		public static void Log(object message) { Host.Print(message.ToString()); }
		public static void LogError(object message) { Host.Print("Error: " + message); }
	}

	public static class Application {
		/// <summary>
		/// Always false here; Unity gives true inside the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }

		public static void Quit() {
			Host.Print("Application quit");
			Host.QuitRequested = true;
		}
	}

	public static class Input {
		/// <summary>
		/// Any name is accepted here; Unity throws ArgumentException for a key name it does not
		/// know.
		/// </summary>
		public static bool GetKeyDown(string name) { return Host.KeyDown(name); }
	}

	public static class Time {
		public static float time { get { return (float)Host.Time; } }
		public static float deltaTime { get { return Host.DeltaTime; } }
	}

	public static class Gizmos {
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public sealed class AudioClip : Object {
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name };
		}
	}

	public class AudioSource : Behaviour {
		public void PlayOneShot(AudioClip clip) { Host.Print("Sound " + clip.name); }
	}
}

namespace UnityEngine.UI {
	public class Image : Behaviour {
		[SerializeField] private Color m_Color = Color.white;
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public class Text : Behaviour {
		[SerializeField] private string m_Text = "";
		public string text { get { return m_Text; } set { m_Text = value; } }
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		/// <summary>
		/// As in Unity, the scene loads at the end of the frame.
		/// </summary>
		public static void LoadScene(string sceneName) { Host.RequestScene(sceneName); }
	}
}
