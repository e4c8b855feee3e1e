/*
 * Team for a remote player: its UI takes the name, rank and leaderboard position from the game's
 * player list, and rolled only stores the rolled number.
 */
using UnityEngine;

public class RemoteTeam : Team
{

    protected override void setupUI()
    {
        PlayerInfo info = board.gameLogic.players[teamInfo.uuid];
        if (info != null)
        {
            info.setPicture(playerUI.profilePicture);
            playerUI.setName(info.uuid, info.rank.name() + "\n🏆 " + info.leaderboardPosition);
        }
    }

    public override void rolled(int num)
    {
        this.currentNum = num;
    }
}
