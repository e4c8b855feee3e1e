/*
 * Drives bet-tier selection and matchmaking for online games, and receives room results as the
 * match delegate. The saved tier is shown with its entry fee and prizes and is stepped by the
 * arrow buttons. On play the tier is saved again, the coin balance is checked, and a shared game
 * is created before matchmaking starts. startGame and coinsSufficient are virtual so subclasses
 * can replace how a match starts and what it costs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class OnlineMultiplayerUI : CoreGameSelectionUI, MatchUpdateDelegate
{
    public byte betTier;
    public Text prizeText, entryText;

    void Start()
    {
        // Defaults to tier 0. The prize text is only filled once tier data has loaded, since
        // dataFor throws for a missing tier.
        betTier = Utils.prefs.get<byte>("pref_bet", 0);
        if(BetTierData.hasData())
            setTier();
        loadColor(FindObjectOfType<Canvas>().transform.Find("OnlineMultiplayer"));
    }

    void Update()
    {

    }

    //Bet Selection UI
    public void nextBetTier()
    {
        betTier = BetTierData.betTierIncrementing(betTier, 1);
        setTier();
    }
    public void prevBetTier()
    {
        betTier = BetTierData.betTierIncrementing(betTier, -1);
        setTier();
    }

    public override void setPlayerCount(int players)
    {
        base.setPlayerCount(players);
        setTier();
    }
    public virtual void setTier()
    {
        BetTierData data = BetTierData.dataFor(betTier);
        // Only two and four players update the prize text; for four it lists the first three
        // places.
        if (players == 2)
            prizeText.text = "WIN: " + data.coinsFor(players, 1) + "~";
        else if (players == 4)
            prizeText.text = "WIN: " + data.coinsFor(players, 1) + "~\n2ND: " + data.coinsFor(players, 2) + "~\n3RD: " + data.coinsFor(players, 3) + "~";
        entryText.text = "ENTRY: " + data.entryCoins() + "~";
    }

    public static bool coinsSufficient(uint entryCoins)
    {
        // When the player is short, the alert's first button brings the in-app purchase panel to
        // the front and opens it. The second button has no action.
        if (PlayerInfo.myInfo.coins < entryCoins)
        {
            List<string> titles = new List<string>();
            List<OnAlertButtonPressed> actions = new List<OnAlertButtonPressed>();

            titles.Add("GET COINS");
            titles.Add("OKAY");
            actions.Add(() => {
                Transform panel = FindObjectOfType<Canvas>().transform.Find("InAppPanel");
                panel.SetAsLastSibling();
                panel.GetComponent<UIAnimator>().open();
            });
            actions.Add(null);

            AlertPopup.showAlertV("TOO FEW COINS!", "You can get more coins by watching ads or buying more.\nDo that now by clicking the button below!!", titles, actions);
            return false;
        }
        return true;
    }
    protected virtual bool coinsSufficient()
    {
        return coinsSufficient(BetTierData.dataFor(betTier).entryCoins());
    }

    public override void play()
    {
        // A game already in progress blocks a second start, such as from a double tap on play.
        if (LudoGame.currentGame != null)
            return;
        base.play();
        Utils.prefs.set("pref_bet", betTier);
        if (coinsSufficient())
        {
            LudoGame.currentGame = new LudoGame(this, selectedColorIndex);
            WorkingScreen.instance.show("WORKING...");
            startGame();
        }
    }

    protected virtual void startGame()
    {
        LudoGame.currentGame.makeMatch(players, betTier);
    }

    //Match Update Delegate
    public void roomStartedSuccessfully()
    {
        SoundManager.manager.musicSound.Stop();
        SceneManager.LoadScene("game");
    }
    public void roomStartedFailed()
    {
        WorkingScreen.instance.hide();
        // Clearing the shared game lets play run again.
        LudoGame.currentGame.quit();
        LudoGame.currentGame = null;
    }

    public void addedPlayer(PlayerInfo info)
    {
        
    }

    public void lostPlayer(string uuid)
    {
            
    }

    public void matchStarted()
    {

    }


    public void cancelMatch()
    {
        
    }
}
