/*
 * Records which of the four colors take part in a local game, then starts the game. Each color
 * toggle writes its slot in playerTypes. play turns the selected slots into the player list for a
 * new LudoGame and loads the game scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LocalMultiplayerUI : MonoBehaviour
{
    /// <summary>
    /// Slots 0 to 3 are yellow, blue, red and green, and all four start selected.
    /// </summary>
    bool[] playerTypes = { true, true, true, true };

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void yellowToggled(bool on)
    {
        toggledPieceType(0, on);
    }

    public void blueToggled(bool on)
    {
        toggledPieceType(1, on);
    }

    public void redToggled(bool on)
    {
        toggledPieceType(2, on);
    }

    public void greenToggled(bool on)
    {
        toggledPieceType(3, on);
    }

    void toggledPieceType(int index, bool on)
    {
        playerTypes[index] = on;
    }

    public void play()
    {

        // Indices of the selected colors; for example, yellow and red on give [0, 2].
        List<int> playerList = new List<int>();
        for (int i = 0; i < playerTypes.Length; i++)
        {
            if (playerTypes[i])
            {
                playerList.Add(i);
            }
        }

        if (playerList.Count <= 1)
        {

            AlertPopup.showErrorAlert("ERROR", "PLEASE SELECT AT LEAST 2 COLORS!");
            return;
        }
        LudoGame.currentGame = new LudoGame(playerList.ToArray());
        SoundManager.manager.musicSound.Stop();
        SceneManager.LoadScene("game");
    }
}
