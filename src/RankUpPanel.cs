/*
 * Shows the rank-up popup and logs progression events for the old and new rank. It also pays the
 * new rank's daily coins straight onto the player's balance.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankUpPanel : MonoBehaviour
{
    public Text titleText, benifitsText, freeCoinsText;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void showRankUp(Rank rank, Rank prevRank)
    {
        AnalyticsHandler.LogEvent("RankUpPanel");
        AnalyticsHandler.ProgressionAnalytics(2, prevRank.name(), 0);
        AnalyticsHandler.ProgressionAnalytics(3, rank.name(), 0);
        gameObject.SetActive(true);
        titleText.text = "YOU'VE RANKED UP\nYOU'RE NOW A " + rank.name().ToUpper() + "!";
        // The ad bonus shown is the gain in the first ad reward: 25 before and 40 now reads +15.
        benifitsText.text = "x"+rank.multiplier+" MULTIPLIER!\n" +
                            "+"+(rank.adRewards[0]-prevRank.adRewards[0])+" ON ALL AD REWARDS!\n"+
                            rank.dailyCoins+" FREE DAILY COINS!\n";
        freeCoinsText.text = "YOU GOT "+rank.dailyCoins+" FREE COINS";
        // Coins are granted when the popup is shown, so each call pays again.
        PlayerInfo.myInfo.coins += (uint)(rank.dailyCoins);
    }
}
