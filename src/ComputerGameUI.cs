/*
 * Setup screen for a game against the computer: it restores the saved colour, then play creates
 * the game and loads the game scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;

public class ComputerGameUI : CoreGameSelectionUI
{
    void Start()
    {
        loadColor(FindObjectOfType<Canvas>().transform.Find("Computer"));
    }

    void Update()
    {

    }

    public override void play()
    {
        base.play();
        LudoGame.currentGame = new LudoGame(players, selectedColorIndex);
        SoundManager.manager.musicSound.Stop();
        SceneManager.LoadScene("game");
    }
}
