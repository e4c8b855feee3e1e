/*
 * Adds a server-sent daily coin reward to the local player, records analytics, refreshes the main
 * UI, and opens the reward panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class DailyReward : MonoBehaviour
{
    public Text RewardDetails;

    public UIAnimator dailyreward;

    public void show(JObject param)
    {
        uint rewardCoins = param.GetValue("coins").ToObject<uint>();
        PlayerInfo.myInfo.coins += rewardCoins;
        GAnalytics.coinAddAnalytics((int)rewardCoins, "dailyReward");

        FindObjectOfType<MainUI>().setInfo();

        // With zero coins the text is left as it was, but the panel still opens.
        if (rewardCoins != 0)
        {
            RewardDetails.text = "+" + rewardCoins + " COIN" + MUtils.suffixForQuantity((int)rewardCoins) + "!";
        }

        dailyreward.open();
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
