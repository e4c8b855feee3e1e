/*
 * Runs the free dice-roll reward screen. A roll is free when every spin is available; otherwise it
 * needs a rewarded ad, and completing that ad sends the spin request. The server reply carries two
 * die faces: the spin count drops, the dice animate, and the player is paid die1 × die2 × rank
 * multiplier, doubled when the 2x bonus is on. After a roll the next refill time is set and a
 * once-a-second coroutine counts down, restoring all spins at zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using GetMyOjbectiveC;
using Newtonsoft.Json.Linq;

public class SpinnerUI : MonoBehaviour
{
    public float arrowXDelta = 10f, arrowSpeed = 5f;
    float minArrowX;
    Die die1, die2;
    UIAnimator spinnerScreen;
    Text multiplierText;
    GameObject x2Text;
    Button rollButton;
    Text rollText;
    RectTransform arrow;
    Text counterText;
    Text earnedText;
    Text timerText;
    GameObject x2IAPButton;
    ParticleSystem confetti;
    /// <summary>
    /// Set by refresh; Update moves the arrow only while spins remain.
    /// </summary>
    bool animatingArrow;
    
    void Awake()
    {
        Transform dicesContainer = GameObject.Find("DiceContainer").transform;
        die1 = dicesContainer.GetChild(0).GetComponent<Die>();
        die2 = dicesContainer.GetChild(1).GetComponent<Die>();

        spinnerScreen = transform.Find("SpinnerScreen").GetComponent<UIAnimator>();
        // The dice are shared scene objects, shown only while this screen is open.
        spinnerScreen.willOpenCallback = () => {
            die1.gameObject.SetActive(true);
            die2.gameObject.SetActive(true);
            refresh(false);
        };
        spinnerScreen.didFinishClosing = () => {
            die1.gameObject.SetActive(false);
            die2.gameObject.SetActive(false);
        };

        multiplierText = spinnerScreen.transform.Find("MultiplierText").GetComponent<Text>();
        x2Text = multiplierText.transform.Find("x2Text").gameObject;
        rollButton = spinnerScreen.transform.Find("RollButton").GetComponent<Button>();
        rollText = rollButton.transform.GetChild(0).GetComponent<Text>();
        arrow = rollButton.transform.GetChild(2).GetComponent<RectTransform>();
        // The arrow's starting x is the left edge of its swing.
        minArrowX = arrow.anchoredPosition.x;
        counterText = rollButton.transform.GetChild(1).GetChild(0).GetComponent<Text>();
        earnedText = spinnerScreen.transform.Find("EarnedText").GetComponent<Text>();
        timerText = rollButton.transform.Find("TimerText").GetComponent<Text>();
        x2IAPButton = spinnerScreen.transform.Find("IAPButton").gameObject;
        confetti = spinnerScreen.transform.Find("Confetti").GetComponent<ParticleSystem>();
    }

    void Start()
    {
        LBClient.universal.mapResponseFor("spin", handleSpin);
        // Completing the rewarded ad is what sends the spin request; roll itself only shows the
        // ad.
        UniAds.shared.getAdObject("roll_rewarded").onCompletion = sendRollFunction;
    }

    public void cleanScreen()
    {
        earnedText.text = "";
    }

    public void refresh(bool startTimerIfNeeded)
    {
        earnedText.text = "";
        confetti.gameObject.SetActive(false);
        multiplierText.text = "x"+PlayerInfo.myInfo.rank.multiplier;
        x2Text.SetActive(MiscPlayerData.is2xCoinEnabled);
        x2IAPButton.SetActive(!MiscPlayerData.is2xCoinEnabled);
        if(MiscPlayerData.spinsLeft > 0)
        {
            rollButton.interactable = true;
            rollText.text = "WATCH AD TO ROLL!";
            animatingArrow = true;
            arrow.gameObject.SetActive(true);
            counterText.transform.parent.gameObject.SetActive(true);
            counterText.text = ""+MiscPlayerData.spinsLeft;
        }
        else
        {
            rollButton.interactable = false;
            animatingArrow = false;
            arrow.gameObject.SetActive(false);
            counterText.transform.parent.gameObject.SetActive(false);
        }

        // A full stock means the next roll needs no ad, hence the different label. The label also
        // shows at zero spins, when the button is disabled.
        if (MiscPlayerData.spinsLeft == MiscPlayerData.maxSpins || MiscPlayerData.spinsLeft == 0)
        {
            rollText.text = "ROLL NOW!";
        }
        refreshTimerText();
        // Once fewer than the maximum spins remain, a countdown coroutine keeps the timer text
        // current.
        if(startTimerIfNeeded && MiscPlayerData.spinsLeft < MiscPlayerData.maxSpins)
        {
            StartCoroutine(startTimer());
        }
    }

    public void refreshTimerText()
    {
        if (MiscPlayerData.spinsLeft == MiscPlayerData.maxSpins)
        {
            timerText.text = "";
            return;
        }
        // Remaining time until the refill. Hours ignores whole days, so only waits under a day
        // display in full.
        TimeSpan timeToGo = new TimeSpan(MiscPlayerData.spinTimerEndTime.Ticks - DateTime.UtcNow.Ticks);
        String timeString = timeToGo.Hours.ToString("00") + ":" + timeToGo.Minutes.ToString("00") + ":" + timeToGo.Seconds.ToString("00");
        if (MiscPlayerData.spinsLeft == 0)
        {
            timerText.text = "";
        } else
        {
            timerText.text = "OR\n";
        }
        timerText.text += "ROLL AGAIN IN " + timeString;

        // At zero the spins refill. The refresh this triggers returns early from refreshTimerText
        // because the count is now full, which also ends the countdown loop.
        if(timeToGo.Ticks <= 0)
        {
            timerEnded();
        }
    }

    private void timerEnded()
    {
        MiscPlayerData.spinsLeft = MiscPlayerData.maxSpins;
        this.refresh(false);
    }

    IEnumerator startTimer()
    {
        // Updates once a second and stops as soon as the spins are refilled.
        while (MiscPlayerData.spinsLeft < MiscPlayerData.maxSpins)
        {
            refreshTimerText();
            yield return new WaitForSeconds(1);
        }
    }
    void Update()
    {
        if (animatingArrow)
        {
            Vector2 anchoredPos = arrow.anchoredPosition;
            // PingPong bounces between 0 and arrowXDelta. With the defaults 10 and 5 the arrow
            // moves 50 units a second, one sweep every 0.2 seconds.
            anchoredPos.x = Mathf.PingPong(Time.time * arrowXDelta * arrowSpeed, arrowXDelta) + minArrowX;
            arrow.anchoredPosition = anchoredPos;
        }
    }


    public void roll()
    {
        SoundManager.manager.playSfx("DiceSound");
        // With every spin available, the roll skips the ad and asks the server directly.
        if(MiscPlayerData.spinsLeft == MiscPlayerData.maxSpins)
        {
            sendRollFunction();
            return;
        }
        if (UniAds.shared.isAdLoaded("roll_rewarded"))
        {
            UniAds.shared.showAd("roll_rewarded");
        } else
        {
            AlertPopup.showErrorAlert("SORRY!", "THERE WAS AN ERROR RETRIEVING ADS, PLEASE TRY AGAIN IN A MINUTE", null);
            // Starts a fresh ad load so that a later tap can succeed.
            UniAds.shared.loadAd("roll_rewarded");
        }
    }

    private void sendRollFunction()
    {
        // The button stays disabled until handleSpin either succeeds and refresh runs, or fails
        // and re-enables it.
        rollButton.interactable = false;
        rollText.text = "ROLLING...";
        LBClient.universal.setCustomErrorHandles();
        LBClient.universal.sendData("spin");
    }

    private void handleSpin(LBClientResult result, JObject param)
    {
        // UI changes are queued as foreground tasks rather than made directly in this handler.
        if(result != LBClientResult.OK)
        {
            Threading.threading.addForegroundTask(() => {
                rollText.text = "ROLL";
                rollButton.interactable = true;
            });
            return;
        }
        int die1 = param.GetValue("die1").ToObject<int>();
        int die2 = param.GetValue("die2").ToObject<int>();

        // The count drops as soon as the server confirms, before the dice animation.
        MiscPlayerData.spinsLeft--;
        Debug.Log("Spin success. spins left: " + MiscPlayerData.spinsLeft);

        Threading.threading.addForegroundTask(() => {
            StartCoroutine(showRoll(die1, die2));
        });
    }

    IEnumerator showRoll(int die1, int die2)
    {
        this.die1.roll(die1);
        this.die2.roll(die2);

        int multiplier = PlayerInfo.myInfo.rank.multiplier;
        // Faces 3 and 5 at multiplier 2 with 2x on give 3 × 5 × 2 × 2 = 60 coins.
        uint coins = (uint)(die1 * die2 * multiplier * (MiscPlayerData.is2xCoinEnabled ? 2 : 1));
        // Coins are credited at once; the balance display waits for setInfo after the animation.
        PlayerInfo.myInfo.coins += coins;
        GAnalytics.coinAddAnalytics((int)coins, "RewardSpin");

        yield return new WaitForSeconds(this.die1.animationTime + 0.5f);
        // The refill deadline restarts from this roll, spinIntervalHours ahead.
        MiscPlayerData.spinTimerEndTime = DateTime.UtcNow.AddHours(MiscPlayerData.spinIntervalHours);
        GetComponent<MainUI>().setInfo();
        // Passing true starts the countdown, since the count is now below the maximum.
        refresh(true);
        confetti.gameObject.SetActive(true);
        confetti.Play();

        string text = "WHOOHOO!\nYOU'VE WON " + coins + "~~";
        // The formula line uses rich-text tags to show the factors smaller and in yellow.
        text += "<size=40><color=#FFFF00>\n("+die1 + "x" + die2 + "x" + multiplier + (MiscPlayerData.is2xCoinEnabled?"x2":"") + " = "+coins+")</color></size>";

        earnedText.text = text;
    }

}
