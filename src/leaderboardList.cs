/*
 * Shows one leaderboard row for a player and opens that player's details when tapped. SetInfo
 * fills in the picture, name, lifetime coins won and position, and keeps the PlayerInfo for
 * showInfo.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class leaderboardList : MonoBehaviour
{
    public Image ProfilePicture;
    public Text Name;
    public Text Position;

    PlayerInfo info;


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetInfo(PlayerInfo info)
    {
        this.info = info;

        info.setPicture(ProfilePicture);

        Name.text = "<size=40>" + info.uuid + "</size>" + "\n" +
                    "<color=#FFDA00>" + "LIFETIME EARNINGS: " + info.coinsWon + "~" + "</color>";

        Position.text = info.leaderboardPosition.ToString();

    }

    public void showInfo()
    {

        SoundManager.manager.playButtonClickSfx();
        // Uses the PlayerInfo stored by SetInfo, so SetInfo must run first.
        PlayerInfoDisplay.displayInfo(this.info, PlayerInfoDisplayType.Regular);
    }


}
