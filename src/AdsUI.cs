/*
 * Runs the rewarded-ad panel. It tracks the remaining ads in MiscPlayerData.adsLeft, shows either
 * the next coin reward or a countdown, and plays the ad through UniAds. When an ad completes,
 * HandleShowResult sends a "watched_ad" request. The reply arrives in readData, which credits the
 * coins, decrements the ads left and queues the UI refresh and success popup. When the count
 * reaches zero, checkForTimer stamps an end time, and startTimer redraws the countdown each second
 * until endTimer refills the count to maxAds.
 */
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AdsUI : MonoBehaviour
{
    /// <summary>
    /// Callback run once after the next credited ad, then cleared in readData.
    /// </summary>
    public Task onAdSuccess;

    public UIAnimator adSuccessPopup;

    public Text adSuccessTitleText;
    public Text adSuccessButtonText;
    public UIAnimator freeCoinsPopup;

    public Text counterText;
    public Text infoText;

    void Start()
    {
        // Both hooks must be registered before the first ad: the completion handler sends the
        // request, and readData handles its reply.
        LBClient.universal.mapResponseFor("watched_ad", readData);
        UniAds.shared.getAdObject("adwatch_rewarded").onCompletion = HandleShowResult;
    }

    public void refresh()
    {
        refreshInfoText();
        refreshCounterText();
        if (MiscPlayerData.adsLeft <= 0)
        {
            StartCoroutine(startTimer());
        }
    }

    public void refreshCounterText()
    {
        if (MiscPlayerData.adsLeft <= 0)
        {
            counterText.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            counterText.transform.parent.gameObject.SetActive(true);
            counterText.text = $"{MiscPlayerData.adsLeft}";
        }
    }

    public void refreshInfoText()
    {
        if (MiscPlayerData.adsLeft > 0)
        {
            // ^adsLeft indexes from the end of adRewards, so 1 ad left shows the last reward and 3
            // left shows the third from last; adsLeft must not exceed the array length.
            var coins = PlayerInfo.myInfo.rank.adRewards[^MiscPlayerData.adsLeft];
            coins *= (uint)(MiscPlayerData.is2xCoinEnabled ? 2 : 1);
            infoText.text = $"+{coins}~";
        }
        else
        {
            // Remaining time is the stored end time minus now, in ticks. Once it is zero or
            // negative, endTimer runs and overwrites this text with the refilled reward.
            var timeLeft = new System.TimeSpan(MiscPlayerData.adWatchTimerEndTime.Ticks - System.DateTime.UtcNow.Ticks);
            infoText.text = $"{timeLeft.Hours.ToString("00")}:{timeLeft.Minutes.ToString("00")}:{timeLeft.Seconds.ToString("00")}";
            if (timeLeft.Ticks <= 0)
            {
                endTimer();
            }
        }
    }

    public void endTimer()
    {
        Debug.Log("timer ended");
        MiscPlayerData.adsLeft = MiscPlayerData.maxAds;
        refreshInfoText();
        refreshCounterText();
    }

    public void checkForTimer()
    {
        if (MiscPlayerData.adsLeft <= 0)
        {
            MiscPlayerData.adWatchTimerEndTime = System.DateTime.UtcNow.AddHours(MiscPlayerData.adIntervalHours);
            StartCoroutine(startTimer());
        }
    }

    IEnumerator startTimer()
    {
        // The loop stops only when adsLeft rises above zero, which endTimer or resetTimer do.
        while (MiscPlayerData.adsLeft <= 0)
        {
            refreshInfoText();
            yield return new WaitForSeconds(1);
        }
    }

    void Update()
    {
    }

    bool showAdPopup = true;

    public void showAd(bool showAdPopup)
    {
        if (MiscPlayerData.adsLeft <= 0)
        {
            AlertPopup.showErrorAlert("SORRY!", "You have to wait to watch more ads!", null);
        }
        else
        {
            if (adSuccessPopup.gameObject.activeSelf)
            {
                adSuccessPopup.close();
            }


            // Stored for readData, which decides on the success popup when the server reply
            // arrives later.
            this.showAdPopup = showAdPopup;
            if (UniAds.shared.isAdLoaded("adwatch_rewarded"))
            {
                UniAds.shared.showAd("adwatch_rewarded", AdShowParameters.None);
            }
            else
            {
                AlertPopup.showErrorAlert("SORRY!", "THERE WAS AN ERROR RETRIEVING ADS, PLEASE TRY AGAIN IN A MINUTE", null);
                // Starts a fresh load so a later attempt can find the ad ready.
                UniAds.shared.loadAd("adwatch_rewarded", true);
            }
        }
    }

    void HandleShowResult()
    {
        LBClient.universal.setCustomErrorHandles();
        // Coins are not granted here; the amount comes back in the "watched_ad" response handled
        // by readData.
        LBClient.universal.sendData("watched_ad", null);
        Debug.Log("ad shown successfully");
    }

    public void resetTimer()
    {
        MiscPlayerData.adsLeft = MiscPlayerData.maxAds;
        refreshInfoText();
        refreshCounterText();
    }

    public void showPopup()
    {
        StartCoroutine(_showPopup());
    }

    IEnumerator _showPopup()
    {
        freeCoinsPopup.open();
        yield return new WaitForSeconds(3);
        freeCoinsPopup.close();
    }

    public void showAdSuccessPopup(uint coinsWon)
    {
        adSuccessTitleText.text = $"CONGRATULATIONS!\nYOU'VE EARNED {coinsWon}~";
        adSuccessButtonText.transform.parent.gameObject.SetActive(MiscPlayerData.adsLeft > 0);
        if (MiscPlayerData.adsLeft > 0)
        {
            // Picks the reward for the next ad, e.g. maxAds 5 and adsLeft 3 read index 2; the
            // amount is doubled when 2x coins are on.
            var arrayIndex = MiscPlayerData.maxAds - MiscPlayerData.adsLeft;
            var coins = PlayerInfo.myInfo.rank.adRewards[arrayIndex];
            adSuccessButtonText.text =
                $"WATCH ANOTHER AD TO GET {(MiscPlayerData.is2xCoinEnabled ? coins * 2 : coins)}~";
        }

        // The IAP button appears only while 2x coins is not enabled.
        adSuccessPopup.transform.Find("AdPopUp/IAPBtn").gameObject.SetActive(!MiscPlayerData.is2xCoinEnabled);
        adSuccessPopup.open();
    }

    private void readData(LBClientResult result, JObject param)
    {
        // A failed result changes nothing: no coins are added and no ad is counted.
        if (result != LBClientResult.Success) return;
        var coins = param.GetValue("coins").ToObject<uint>();
        PlayerInfo.myInfo.coins += coins;
        MiscPlayerData.adsLeft--;
        Debug.Log("Ad watch success. Ads left: " + MiscPlayerData.adsLeft);
        // UI work is queued as a foreground task. checkForTimer runs after the decrement, so the
        // timer starts on the reply that brings adsLeft to zero.
        Threading.threading.addForegroundTask(() =>
        {
            checkForTimer();
            refreshInfoText();
            refreshCounterText();
            FindObjectOfType<MainUI>().setInfo();
            if (showAdPopup)
            {
                showAdSuccessPopup(coins);
                adSuccessPopup.transform.Find("AdPopUp/WatchAd/2xcoin")
                    .gameObject.SetActive(MiscPlayerData.is2xCoinEnabled);
                adSuccessPopup.transform.Find("AdPopUp/IAPBtn").gameObject
                    .SetActive(!MiscPlayerData.is2xCoinEnabled);
            }

            if (onAdSuccess != null)
            {
                // Cleared after running, so a callback fires for one ad only.
                onAdSuccess.Invoke();
                onAdSuccess = null;
            }

            GAnalytics.coinAddAnalytics((int)coins, "RewardAds", null);

            refresh();
        });
    }
}
