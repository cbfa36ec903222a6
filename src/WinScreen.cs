/*
 * Shows the winner by reading winningPlayer from the scene's PlayerWinstate, then returns to the
 * Menu scene when button 1 is pressed on any of joysticks 1 to 4.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class WinScreen : MonoBehaviour {

    public Text winText;
    
    private int playerNumber;
    // Use this for initialization
    void Start () {
        playerNumber = FindObjectOfType<PlayerWinstate>().winningPlayer;
        // winningPlayer is zero-based, so a value of 0 is shown as "Player 1".
        winText.text = "Player   " + (playerNumber + 1) + "   wins!";
        winText.gameObject.SetActive(true);
    }
    // Update is called once per frame
    public void Update () {
        // The else-if chain requests at most one scene load per frame, even if several pads press
        // the button together.
        if (Input.GetKeyDown("joystick 1 button 1"))
        {
            FindObjectOfType<SceneController>().FadeAndLoadScene("Menu");
        }
        else if (Input.GetKeyDown("joystick 2 button 1"))
        {
            FindObjectOfType<SceneController>().FadeAndLoadScene("Menu");
        }
        else if (Input.GetKeyDown("joystick 3 button 1"))
        {
            FindObjectOfType<SceneController>().FadeAndLoadScene("Menu");
        }
        else if (Input.GetKeyDown("joystick 4 button 1"))
        {
            FindObjectOfType<SceneController>().FadeAndLoadScene("Menu");
        }
    }
}
