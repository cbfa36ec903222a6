using System.Collections.Generic;

/// <summary>
/// Which players take part in the match; a plain object, so it outlives scene loads.
/// </summary>
public class GameState {

	public class PlayerState {
		public bool IsPlaying;
	}

	private static GameState instance;
	public static GameState Instance {
		get {
			if (instance == null) {
				instance = new GameState ();
			}
			return instance;
		}
	}

	public readonly Dictionary<int, PlayerState> Players = new Dictionary<int, PlayerState> ();

	public void Reset () {
		Players.Clear ();
	}

	public void InitPlayer (int player) {
		Players [player] = new PlayerState ();
	}

	public void SetPlayerState (int player, bool isPlaying) {
		Players [player].IsPlaying = isPlaying;
	}
}
