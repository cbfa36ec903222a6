/*
 * Drives the menu and win scenes through Host and Program. Text commands stand for button presses
 * and elapsed time, and the screen is read back as one string. Start resets the host, registers
 * the scenes with the winner's index, loads a scene and runs one frame, so each test begins from
 * fresh state. The tests fix the ready countdown, which players end up marked as playing, when
 * scenes load, and who can quit.
 */
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests {
	/// <summary>
	/// Host.Reset comes first so that nothing from an earlier test carries over. The closing frame
	/// lets the loaded scene draw before anything reads Screen.
	/// </summary>
	private static void Start(string scene, int winningPlayer = 0) {
		Host.Reset();
		Scenes.Register(winningPlayer);
		Host.LoadScene(scene);
		Host.Frame();
	}

	private static float OnAlpha(string panel) {
		return GameObject.Find(panel).GetComponentInChildren<Image>().color.a;
	}

	[Fact]
	public void ReadyPlayersCountDownAreMarkedPlayingAndCity1Loads() {
		Start(Scenes.Menu);
		Assert.Equal("Countdown: Press X to join | Ready: ", Program.Screen());
		Program.Feed("1 X");
		Program.Feed("3 X");
		Assert.Equal("Countdown: 5 | Ready: 1 3", Program.Screen());
		// Only players 1 and 3 joined, so player two's panel keeps alpha 0.7.
		Assert.Equal(0.7f, OnAlpha("ReadyPlayerTwo"));
		Program.Feed("wait 2");
		Assert.Equal("Countdown: 3 | Ready: 1 3", Program.Screen());

		// After five seconds in total, players 1 and 3 (indices 0 and 2) are marked playing, but
		// City1 only loads about one more second later.
		Program.Feed("wait 3");
		Assert.True(GameState.Instance.Players[0].IsPlaying);
		Assert.True(GameState.Instance.Players[2].IsPlaying);
		Assert.False(GameState.Instance.Players[1].IsPlaying);
		Assert.False(GameState.Instance.Players[3].IsPlaying);
		Assert.DoesNotContain("Loaded scene City1", Host.Log);
		Program.Feed("wait 1.1");
		Assert.Contains("Loaded scene City1", Host.Log);
	}

	[Fact]
	public void WinScreenShowsTheOneBasedWinnerAndAJoystickButtonLoadsTheMenu() {
		Start(Scenes.Win, 2);
		// Winner index 2 is shown one-based, as player 3.
		Assert.Equal("Win text: Player   3   wins!", Program.Screen());
		Program.Feed("joystick 4 button 1");
		Program.Feed("wait 1.1");
		Assert.Contains("Loaded scene Menu", Host.Log);
		Assert.Equal("Countdown: Press X to join | Ready: ", Program.Screen());
	}

	[Fact]
	public void PressingXAgainMakesThePlayerUnreadyAndStopsTheCountdown() {
		Start(Scenes.Menu);
		Program.Feed("2 X");
		Program.Feed("2 X");
		Assert.Equal("Countdown: Press X to join | Ready: ", Program.Screen());
		// Pressing X a second time takes the player off the ready list, and the panel goes back to
		// alpha 0.7.
		Assert.Equal(0.7f, OnAlpha("ReadyPlayerTwo"));
		Program.Feed("wait 7");
		Assert.DoesNotContain("Loaded scene City1", Host.Log);
	}

	[Fact]
	public void AnyToggleRestartsTheFiveSeconds() {
		Start(Scenes.Menu);
		Program.Feed("1 X");
		Program.Feed("wait 4");
		Program.Feed("2 X");
		Assert.Equal("Countdown: 5 | Ready: 1 2", Program.Screen());
		// The toggle at 4 seconds restarts the count. 4.8 seconds later nobody is playing yet, and
		// at 5.0 seconds they are.
		Program.Feed("wait 4.8");
		Assert.False(GameState.Instance.Players[0].IsPlaying);
		Program.Feed("wait 0.2");
		Assert.True(GameState.Instance.Players[0].IsPlaying);
	}

	[Fact]
	public void GoGoGoShowsOnceTheSecondsLeftRoundToZero() {
		Start(Scenes.Menu);
		Program.Feed("4 X");
		// With 0.6 seconds left the screen shows 1. With 0.5 left it already shows Go go go!,
		// before anyone is marked playing.
		Program.Feed("wait 4.4");
		Assert.Equal("Countdown: 1 | Ready: 4", Program.Screen());
		Program.Feed("wait 0.1");
		Assert.Equal("Countdown: Go go go! | Ready: 4", Program.Screen());
		Assert.False(GameState.Instance.Players[3].IsPlaying);
	}

	[Fact]
	public void OnlyPlayerOnesMenuActionQuits() {
		Start(Scenes.Menu);
		// Menu from player 2 does nothing. Only player 1's Menu asks the host to quit.
		Program.Feed("2 Menu");
		Assert.False(Host.QuitRequested);
		Program.Feed("1 Menu");
		Assert.True(Host.QuitRequested);
	}
}
