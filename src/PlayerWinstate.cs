using UnityEngine;

/// <summary>
/// The winner of the last match, zero-based, read by WinScreen.
/// </summary>
public class PlayerWinstate : MonoBehaviour {

	public int winningPlayer;

}
