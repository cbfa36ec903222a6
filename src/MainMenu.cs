/*
 * Runs the join lobby. Each frame it reads the X button of four Rewired players to toggle their
 * ready flags, and once at least minimumPlayers are ready it counts a five-second timer down and
 * loads SceneAfterReady. Every ready setter recounts the ready players, which restarts the timer,
 * and then refreshes each player's "On" image. When the countdown ends, the ready players are
 * recorded in GameState before the scene change.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;

public class MainMenu : MonoBehaviour {

	private float timer = 5f;
	private int readyPlayersCount = 0;
	private int minimumPlayers = 1;

	public string SceneAfterReady = "City1";

	private bool isPlayerOneReady;
	/// <summary>
	/// Assigning through the property, not the field, keeps readyPlayersCount, the timer and the
	/// graphics in step, so any join or leave restarts the countdown.
	/// </summary>
	public bool IsPlayerOneReady {
		get { return isPlayerOneReady; }
		private set {
			isPlayerOneReady = value;
			UpdateReadyPlayersCount ();
			UpdatePlayerReadyGraphics ();
		}
	}
	private bool isPlayerTwoReady;
	public bool IsPlayerTwoReady {
		get { return isPlayerTwoReady; }
		private set {
			isPlayerTwoReady = value;
			UpdateReadyPlayersCount ();
			UpdatePlayerReadyGraphics ();
		}
	}
	private bool isPlayerThreeReady;
	public bool IsPlayerThreeReady {
		get { return isPlayerThreeReady; }
		private set {
			isPlayerThreeReady = value;
			UpdateReadyPlayersCount ();
			UpdatePlayerReadyGraphics ();
		}
	}
	private bool isPlayerFourReady;
	public bool IsPlayerFourReady {
		get { return isPlayerFourReady; }
		private set {
			isPlayerFourReady = value;
			UpdateReadyPlayersCount ();
			UpdatePlayerReadyGraphics ();
		}
	}
	/// <summary>
	/// Latches true when the countdown ends, so Ready stops counting and the scene load is
	/// requested only once.
	/// </summary>
	private bool ready = false;

	/// <summary>
	/// Reset writes the backing fields directly, skipping the setters, and refreshes the text and
	/// images itself; GameState is reset before any player can be marked ready.
	/// </summary>
	void Awake () {
		Reset ();
		GameState.Instance.Reset ();
	}

	void Update () {

		Player player1 = ReInput.players.GetPlayer (0);
		Player player2 = ReInput.players.GetPlayer (1);
		Player player3 = ReInput.players.GetPlayer (2);
		Player player4 = ReInput.players.GetPlayer (3);

		// Only the first player's Menu button quits.
		if (player1.GetButtonDown ("Menu")) {
			Application.Quit ();
		}

		// The else-if means one press flips the flag once: ready becomes unready and unready
		// becomes ready.
		if(!IsPlayerOneReady && player1.GetButtonDown("X")){
			IsPlayerOneReady = true;
		} else if (IsPlayerOneReady && player1.GetButtonDown ("X")) {
			IsPlayerOneReady = false;
		}

		if(!IsPlayerTwoReady && player2.GetButtonDown("X")){
			IsPlayerTwoReady = true;
		} else if (IsPlayerTwoReady && player2.GetButtonDown ("X")) {
			IsPlayerTwoReady = false;
		}

		if(!IsPlayerThreeReady && player3.GetButtonDown("X")){
			IsPlayerThreeReady = true;
		} else if (IsPlayerThreeReady && player3.GetButtonDown ("X")) {
			IsPlayerThreeReady = false;
		}

		if(!IsPlayerFourReady && player4.GetButtonDown("X")){
			IsPlayerFourReady = true;
		} else if (IsPlayerFourReady && player4.GetButtonDown ("X")) {
			IsPlayerFourReady = false;
		}

		Ready ();

	}

	void FixedUpdate() {
	}

	private void Ready() {

		// With minimumPlayers at 1, a single ready player starts the countdown; at zero ready
		// players the timer does not move.
		if (ready || readyPlayersCount < minimumPlayers) {
			return;
		}

		timer = timer - Time.deltaTime;

		UpdateTimerText ();

		if (timer <= 0f) {
			ready = true;
			SetGameState ();
			FindObjectOfType<SceneController>().FadeAndLoadScene(SceneAfterReady);
		}


	}

	/// <summary>
	/// Each call finds the four panels by name and sets the alpha of each one's child Image named
	/// "On" to 1 when ready or 0.7 when not; Color is a struct, so the edited copy must be assigned
	/// back.
	/// </summary>
	private void UpdatePlayerReadyGraphics() {

        Image[] playerOneImages = GameObject.Find ("ReadyPlayerOne").GetComponentsInChildren<Image> ();
        Image[] playerTwoImages = GameObject.Find ("ReadyPlayerTwo").GetComponentsInChildren<Image> ();
        Image[] playerThreeImages = GameObject.Find ("ReadyPlayerThree").GetComponentsInChildren<Image> ();
        Image[] playerFourImages = GameObject.Find ("ReadyPlayerFour").GetComponentsInChildren<Image> ();

        Color onColourP1 = playerOneImages.First (x => x.name == "On").color;
        Color onColourP2 = playerTwoImages.First (x => x.name == "On").color;
        Color onColourP3 = playerThreeImages.First (x => x.name == "On").color;
        Color onColourP4 = playerFourImages.First (x => x.name == "On").color;

		if (isPlayerOneReady) {
			onColourP1.a = 1f;
		} else {
			onColourP1.a = 0.7f;
		}

		if (isPlayerTwoReady) {
			onColourP2.a = 1f;
		} else {
			onColourP2.a = 0.7f;
		}

		if (isPlayerThreeReady) {
			onColourP3.a = 1f;
		} else {
			onColourP3.a = 0.7f;
		}

		if (isPlayerFourReady) {
			onColourP4.a = 1f;
		} else {
			onColourP4.a = 0.7f;
		}

        playerOneImages.First (x => x.name == "On").color = onColourP1;
        playerTwoImages.First (x => x.name == "On").color = onColourP2;
        playerThreeImages.First (x => x.name == "On").color = onColourP3;
        playerFourImages.First (x => x.name == "On").color = onColourP4;

		// InitPlayer runs for all four slots on every refresh, whether or not the player is ready.
		GameState.Instance.InitPlayer (0);
		GameState.Instance.InitPlayer (1);
		GameState.Instance.InitPlayer (2);
		GameState.Instance.InitPlayer (3);

	}

	private void UpdateTimerText() {

        Text t = GameObject.Find ("ReadyCountdown").GetComponentInChildren<Text>();

		if (readyPlayersCount < minimumPlayers) {
			t.text = "Press X to join";
		} else {

			// Mathf.RoundToInt rounds .5 to the even number, so a timer of 1.5 shows 2, and 0.5
			// gives 0 and "Go go go!" before the scene loads at 0 or below.
			int time = Mathf.RoundToInt (timer);

			if (time <= 0) {
				t.text = "Go go go!";
			} else {
				t.text = time.ToString();
			}

		}
			

	}

	private void UpdateReadyPlayersCount() {
		readyPlayersCount = 0;
		if (isPlayerOneReady) { readyPlayersCount++; }
		if (isPlayerTwoReady) { readyPlayersCount++; }
		if (isPlayerThreeReady) { readyPlayersCount++; }
		if (isPlayerFourReady) { readyPlayersCount++; }
		// Any change to the ready set restarts the countdown from five seconds, even when the
		// count stays above the minimum.
		timer = 5f;
		UpdateTimerText ();
	}

	private void Reset() {
		timer = 5f;
		readyPlayersCount = 0;
		isPlayerOneReady = false;
		isPlayerTwoReady = false;
		isPlayerThreeReady = false;
		isPlayerFourReady = false;

		UpdateTimerText ();
		UpdatePlayerReadyGraphics ();
	}

	/// <summary>
	/// Only ready players are marked true; slots that are not ready are left untouched.
	/// </summary>
	private void SetGameState() {
		if(isPlayerOneReady) {
			GameState.Instance.SetPlayerState(0, true);
		}
		if(isPlayerTwoReady) {
			GameState.Instance.SetPlayerState(1, true);
		}
		if(isPlayerThreeReady) {
			GameState.Instance.SetPlayerState(2, true);
		}
		if(isPlayerFourReady) {
			GameState.Instance.SetPlayerState(3, true);
		}
	}
	
}
