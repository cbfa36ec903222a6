using System;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Does the engine's part for the menu and the win screen: builds their scenes as the scene
/// files would hold them, starts one and feeds typed input to it.
/// Usage: Example [scene, "Menu" by default] [zero-based winning player for "Win"]
/// Input lines: "1 X" presses player 1's X, "joystick 2 button 1" presses that key, each for one
/// frame; "wait 2.5" runs that many seconds of frames.
/// </summary>
public static class Program {
	public static void Main(string[] args) {
		Scenes.Register(args.Length > 1 ? int.Parse(args[1]) : 0);
		Host.LoadScene(args.Length > 0 ? args[0] : Scenes.Menu);
		Host.Frame();
		for (var line = ""; line != null && !Host.QuitRequested; line = Console.ReadLine()) {
			if (line.Trim() != "") {
				Feed(line.Trim());
			}
			if (Screen() != "") {
				Console.WriteLine(Screen());
			}
		}
	}

	public static void Feed(string line) {
		var words = line.Split(' ');
		int player;
		if (words[0] == "wait" && words.Length == 2) {
			Host.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
			return;
		}
		if (words.Length == 2 && int.TryParse(words[0], out player)) {
			Host.Press(player - 1, words[1]);
		} else {
			Host.Press(line);
		}
		Host.Frame();
	}

	/// <summary>
	/// What the screen shows: the countdown and the ready players (their "On" image at full
	/// alpha), or the win text.
	/// </summary>
	public static string Screen() {
		if (Object.FindObjectOfType<MainMenu>()) {
			var ready = Scenes.ReadyPanels.Select((name, i) => new { name, i })
				.Where(p => GameObject.Find(p.name).GetComponentInChildren<Image>().color.a == 1f)
				.Select(p => (p.i + 1).ToString());
			return "Countdown: " + GameObject.Find("ReadyCountdown").GetComponentInChildren<Text>().text
				+ " | Ready: " + string.Join(" ", ready);
		}
		var winScreen = Object.FindObjectOfType<WinScreen>();
		return winScreen ? "Win text: " + winScreen.winText.text : "";
	}
}

/// <summary>
/// The menu and win scenes, built as their scene files would hold them.
/// </summary>
public static class Scenes {
	public const string Menu = "Menu";
	public const string Win = "Win";
	public static readonly string[] ReadyPanels = { "ReadyPlayerOne", "ReadyPlayerTwo", "ReadyPlayerThree", "ReadyPlayerFour" };

	public static void Register(int winningPlayer) {
		Host.AddScene(Menu, BuildMenu);
		Host.AddScene(Win, () => BuildWin(winningPlayer));
	}

	private static void BuildMenu() {
		new GameObject("MainMenu", typeof(MainMenu));
		new GameObject("SceneController", typeof(SceneController));
		foreach (var panel in ReadyPanels) {
			new GameObject("On", typeof(Image)).transform.parent = new GameObject(panel).transform;
		}
		new GameObject("Text", typeof(Text)).transform.parent = new GameObject("ReadyCountdown").transform;
	}

	private static void BuildWin(int winningPlayer) {
		var text = new GameObject("WinText", typeof(Text));
		text.SetActive(false);
		new GameObject("WinScreen", typeof(WinScreen)).GetComponent<WinScreen>().winText = text.GetComponent<Text>();
		new GameObject("PlayerWinstate", typeof(PlayerWinstate)).GetComponent<PlayerWinstate>().winningPlayer = winningPlayer;
		new GameObject("SceneController", typeof(SceneController));
	}
}
