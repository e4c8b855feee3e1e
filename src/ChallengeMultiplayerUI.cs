/*
 * Challenge match setup: it either joins an existing challenge room or creates a room that
 * challenges a given player. A non-empty room uuid set through setProperties switches the coin
 * check, the entry and prize text, and startGame to the join path; otherwise the base behaviour
 * and createRoom are used.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;

public class ChallengeMultiplayerUI : OnlineMultiplayerUI
{
    string joinRoomUUID;
    uint entryCoins;
    string challengedUUID;

    protected override bool coinsSufficient()
    {
        if (!string.IsNullOrEmpty(joinRoomUUID))
        {
            return coinsSufficient(entryCoins);
        }
        return base.coinsSufficient();
    }

    public override void setTier()
    {
        if (!string.IsNullOrEmpty(joinRoomUUID))
        {
            entryText.text = "ENTRY: " + entryCoins + "~";
            // The prize ratio comes from tier 0: coinsFor(2, 1) divided by its entry coins. If
            // that ratio were 1.8, an entry of 200 would show WIN: 360, with the result rounded
            // up.
            float perk = ((float)BetTierData.dataFor(0).coinsFor(2, 1) / (float)BetTierData.dataFor(0).entryCoins());
            int prizeWon = Mathf.CeilToInt(((float)entryCoins) * perk);
            prizeText.text = "WIN: " + prizeWon + "~";
        }
        else
        {
            base.setTier();
        }
    }

    /// <summary>
    /// Also fixes the match at two players. ChallengePopupUI passes a null challenged uuid when
    /// joining.
    /// </summary>
    public void setProperties(string roomUUID, uint entryCoins, string challengeUUID)
    {
        joinRoomUUID = roomUUID;
        this.entryCoins = entryCoins;
        challengedUUID = challengeUUID;
        players = 2;
    }

    protected override void startGame()
    {
        if (!string.IsNullOrEmpty(joinRoomUUID))
        {
            LudoGame.currentGame.joinRoom(joinRoomUUID, true);
        }
        else
        {
            LudoGame.currentGame.createRoom(true, betTier, challengedUUID);
        }
    }
}
