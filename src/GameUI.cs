/*
 * Runs the in-game screen of a board game. Awake finds each scene widget by name and clones one
 * player panel template into four, and every later method uses those references. Start opens the
 * waiting room for online matches and registers this object as the match delegate, so addedPlayer,
 * lostPlayer and matchStarted keep the lobby current. During play it moves the die and a bobbing
 * arrow to whoever's turn it is, and builds chat buttons from the static message table. It also
 * handles powerup purchases, including the immunity pawn-selection mode that HumanTeam reads
 * through selectingImmunity, and shows end-of-game and leave prompts.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameUI : MonoBehaviour, MatchUpdateDelegate
{
    /// <summary>
    /// Pairs a chat text with a coin cost. Entries with cost zero are free; costed entries charge
    /// the sender in sendTextMessage(int).
    /// </summary>
    public struct Message
    {
        /// <summary>
        /// Cost given to every entry after the run of free phrases in the table.
        /// </summary>
        private const uint defaultCost = 20u;

        public string message;
        public uint cost;

        public Message(string message, uint cost)
        {
            this.message = message;
            this.cost = cost;
        }

        /// <summary>
        /// Order matters. Index 0 does not send anything; it focuses the custom text field.
        /// makeMessageUIs lays out the leading zero-cost run (indices 1 to 26) as text buttons.
        /// Everything from the first costed entry (index 27) to the end goes to the second scroll
        /// view, so an entry moved across that boundary changes section.
        /// </summary>
        public static readonly Message[] messages =
        {
            new Message("custom", 0),
            new Message("Hi!", 0),
            new Message("Hello!", 0),
            new Message("Play Fast!", 0),
            new Message("Okay!", 0),
            new Message("No please!", 0),
            new Message("I am Number One!", 0),
            new Message("I need to go, Sorry!", 0),
            new Message("Some urgent work, Bye!", 0),
            new Message("Don’t run away!", 0),
            new Message("Bye! Bye!", 0),
            new Message("Game is not over yet!", 0),
            new Message("Hahahaha!", 0),
            new Message("All the Best!", 0),
            new Message("You can’t beat me!", 0),
            new Message("Today is my Day!", 0),
            new Message("Why you hit me?", 0),
            new Message("Let’s play daily! Add me as buddy", 0),
            new Message("We can chat, add me as buddy!", 0),
            new Message("Boom Boom", 0),
            new Message("Yeah!", 0),
            new Message("OMG", 0),
            new Message("%&$#&%$#$", 0),
            new Message("LOL", 0),
            new Message("Oops!", 0),
            new Message("I am the best!", 0),
            new Message("Ludo One is Awesome!", 0),
            new Message("|0", defaultCost),
            new Message("|1", defaultCost),
            new Message("|2", defaultCost),
            new Message("|3", defaultCost),
            new Message("|4", defaultCost),
            new Message("|5", defaultCost),
            new Message("|6", defaultCost),
            new Message("|7", defaultCost),
            new Message("|8", defaultCost),
            new Message("|9", defaultCost),
            new Message("*0", defaultCost),
            new Message("*1", defaultCost),
            new Message("*2", defaultCost),
            new Message("*3", defaultCost),
            new Message("*4", defaultCost),
            new Message("*5", defaultCost),
            new Message("*6", defaultCost),
            new Message("*7", defaultCost),
            new Message("*8", defaultCost),
            new Message("*9", defaultCost),
            new Message("#0", defaultCost),
            new Message("#1", defaultCost),
            new Message("#2", defaultCost),
            new Message("#3", defaultCost),
            new Message("#4", defaultCost),
            new Message("#5", defaultCost),
            new Message("#6", defaultCost),
            new Message("#7", defaultCost),
            new Message("#8", defaultCost),
            new Message("#9", defaultCost),
            new Message("@0", defaultCost),
            new Message("@1", defaultCost),
            new Message("@2", defaultCost),
            new Message("@3", defaultCost),
            new Message("@4", defaultCost),
            new Message("@5", defaultCost),
        };
    }

    public RectTransform buttonPrefab;
    public RectTransform emojiPrefab;
    public ChallengePopupUI challengePopupUI;

    /// <summary>
    /// Height of the arrow's bob. Multiplied by arrowSpeed, it also sets the bob rate used in
    /// Update.
    /// </summary>
    public float arrowYDelta = 10f;
    public float arrowSpeed = 5f;

    /// <summary>
    /// When false, positionDice returns at once. It is also passed to every PlayerUI.placeUI call.
    /// </summary>
    public bool surroundMode = true;
    /// <summary>
    /// Set by requestImmunity and cleared by finishImmunity. While true, HumanTeam taps choose a
    /// pawn for immunity instead of rolling or moving.
    /// </summary>
    public bool selectingImmunity;

    /// <summary>
    /// Slot 0 is the scene's UI_0 panel and slots 1 to 3 are clones of it, all made in Awake.
    /// </summary>
    [HideInInspector]
    public PlayerUI[] playerUIs = new PlayerUI[4];
    /// <summary>
    /// Indices into powerupButtons. They match children 1 and 2 of the powerups panel, because
    /// Awake reads child i + 1.
    /// </summary>
    public const int totalPowerups = 2;
    private Button[] powerupButtons = new Button[totalPowerups];
    public const int immunityIndex = 0;
    public const int higherNumbersIndex = 1;

    /// <summary>
    /// One lobby seat per colour index, filled from Board/PlayerUI0 to PlayerUI3.
    /// </summary>
    private PlayerInfoUI[] playerInfos = new PlayerInfoUI[4];

    public GameObject chatPopup;

    private GameOverUI gameOverPanel;
    private LudoBoard board;
    private RectTransform messageUIParent;
    /// <summary>
    /// Target y that Update eases messageUIParent toward each frame. setMessageSection sets it.
    /// </summary>
    private float currentMessageUIPosition;
    private RectTransform scrollContentText;
    private RectTransform scrollContentEmoji;
    public GameObject BottomLeave;

    private RectTransform arrow;
    /// <summary>
    /// Bottom of the arrow's bob range. positionDice resets it for the side of the screen whose
    /// turn it is.
    /// </summary>
    private float minArrowY;

    private GameObject matchWaitingUI;
    private Text roomCodeText;
    private GameObject shareButton;
    private GameObject startButton;
    private Text infoText;
    private GameObject lookingObject;
    [HideInInspector]
    public GameObject powerupsButton;

    private Text gameInfoText;

    private RectTransform diePositionBottom;
    private RectTransform diePositionUp;

    private UIAnimator powerupsPanel;
    private UIAnimator pawnSelectionPanel;
    private Text coinBalanceText;
    private GameObject buyCoinsButton;
    private InputField customMessageField;

    /// <summary>
    /// A renamed or missing scene object makes the matching lookup below fail here, before any
    /// other method can use it.
    /// </summary>
    void Awake()
	{
		Utils.setOrthoSize();

		gameInfoText = GameObject.Find("GameInfoText").GetComponent<Text>();
		messageUIParent = GameObject.Find("MessageUI").GetComponent<RectTransform>();
		scrollContentText = GameObject.Find("ScrollContentText").GetComponent<RectTransform>();
        scrollContentEmoji = GameObject.Find("ScrollContentEmoji").GetComponent<RectTransform>();
		gameOverPanel = transform.Find("GameOverPanel").GetComponent<GameOverUI>();

        powerupsPanel = transform.Find("PowerupsPanel").GetComponent<UIAnimator>();
        pawnSelectionPanel = transform.Find("PawnSelectionPanel").GetComponent<UIAnimator>();
        customMessageField = GameObject.Find("CustomMessageField").GetComponent<InputField>();

        for (int i=0; i<totalPowerups; i++)
        {
            // The powerups panel is indexed by position: child 0 is the balance text, children 1
            // and 2 are the two buttons, and child 3 is the buy-coins button. Index 0 shows the
            // immunity cost; every other index shows the other powerup cost.
            powerupButtons[i] = powerupsPanel.transform.GetChild(i + 1).GetComponent<Button>();
            Text text = powerupButtons[i].transform.GetChild(1).GetComponent<Text>();
            int cost = i == immunityIndex ? LBClient.immunityPowerupCost : LBClient.hnPowerupCost;
            text.text = "BUY FOR " + cost + "~";
        }

        coinBalanceText = powerupsPanel.transform.GetChild(0).GetComponent<Text>();
        buyCoinsButton = powerupsPanel.transform.GetChild(3).gameObject;

        diePositionUp = GameObject.Find("Buttons").GetComponent<RectTransform>();
        diePositionBottom = GameObject.Find("DicePosition").GetComponent<RectTransform>();

        arrow = GameObject.Find("Arrow").GetComponent<RectTransform>();
        arrow.gameObject.SetActive(false);
        // Keep the arrow's design-time height as the bob base until positionDice first moves it.
        minArrowY = arrow.anchoredPosition.y;

        board = GameObject.FindObjectOfType<LudoBoard>();

        matchWaitingUI = transform.Find("MatchMaking").gameObject;
        roomCodeText = matchWaitingUI.transform.Find("RoomCodeText").GetComponent<Text>();
        shareButton = matchWaitingUI.transform.Find("ShareButton").gameObject;

        Transform boardTransform = matchWaitingUI.transform.Find("Board");

        lookingObject = boardTransform.transform.Find("LookingForPlayers").gameObject;
        startButton = lookingObject.transform.Find("StartButton").gameObject;
        infoText = boardTransform.transform.Find("InfoText").GetComponent<Text>();

        powerupsButton = GameObject.Find("PowerupsButton");

        for (int i=0; i<playerInfos.Length; i++)
        {
            playerInfos[i] = boardTransform.Find("PlayerUI" + i).GetComponent<PlayerInfoUI>();
        }

        playerUIs[0] = GameObject.Find("UI_0").GetComponent<PlayerUI>();
        // The template is deactivated before cloning, so each copy made below starts inactive as
        // well.
        playerUIs[0].gameObject.SetActive(false);

		// Slot 3 stays beside the template under the same parent, while slots 1 and 2 go under
		// TopPanel/Panel B.
		playerUIs[3] = Instantiate(playerUIs[0], playerUIs[0].transform.parent);
		playerUIs[3].gameObject.name = "UI_3";

        Transform topPanelB = GameObject.Find("TopPanel").transform.Find("Panel B");
        for (int i=1; i<3; i++)
        {
            playerUIs[i] = Instantiate(playerUIs[0], topPanelB);
			playerUIs[i].gameObject.name = "UI_" + i;
        }
    }

    /// <summary>
    /// Only online matches use the waiting room. Its buttons and prize text are settled by the
    /// refreshPlayerUIs call at the end of this block.
    /// </summary>
    void Start()
    {
        if (board.gameLogic != null && board.gameLogic.gameType == GameType.OnlineMultiplayer)
        {
            roomStartedSuccessfully();
            board.gameLogic.matchDelegate = this;
            // Hidden until refreshPlayerUIs decides; that call below may turn it back on.
            startButton.SetActive(false);
            Text waitingText = lookingObject.transform.Find("Text").GetComponent<Text>();
            switch (board.gameLogic.matchType)
            {
                case OnlineMatchType.Challenge:
                    waitingText.text = "WAITING FOR YOUR OPPONENT...";
                    break;
                case OnlineMatchType.Friends:
                    waitingText.text = "WAITING FOR YOUR FRIENDS...";
                    break;
                case OnlineMatchType.Regular:
                    waitingText.text = "WAITING FOR PLAYERS...";
                    break;
            }
            // Challenge matches hide the room code and share button. Friends and Regular matches
            // both show them and log the same event.
            if (board.gameLogic.matchType == OnlineMatchType.Challenge)
            {
                roomCodeText.gameObject.SetActive(false);
                shareButton.SetActive(false);
                AnalyticsHandler.LogEvent("vsOnlineMultiplayer");
            }
            else
            {
                roomCodeText.gameObject.SetActive(true);
                shareButton.SetActive(true);
				AnalyticsHandler.LogEvent("vsFriends");
			}
			
            refreshPlayerUIs();
        }

        SoundManager.manager.playSfx("GameplayStart");

        UniAds.shared.loadAd("fb_native", true);
    }

    /// <summary>
    /// Hides the buddy prompt five seconds after matchStarted shows it.
    /// </summary>
    IEnumerator WaitAndClosePopup()
    {
        yield return new WaitForSeconds(5);
        chatPopup.SetActive(false);
    }

    /// <summary>
    /// Turn indices 1 and 2 put the die at the top anchor, hide the top button row, show
    /// BottomLeave and flip the arrow upside down. Every other index uses the bottom anchor. For
    /// example, with an arrow 40 high, the top base is the anchor's y − 26 and the bottom base is
    /// the anchor's y + 72. Update then bobs the arrow up to arrowYDelta above that base.
    /// </summary>
    public void positionDice(int currentIndex)
    {
        if (!surroundMode) return;

        if (currentIndex == 1 || currentIndex == 2)
        {
            board.die.setPosition(diePositionUp.position);
            diePositionUp.gameObject.SetActive(false);
            BottomLeave.SetActive(true);

            arrow.localScale = new Vector3(1, -1, 1);
            // Reparent before computing the base, so minArrowY is in the same parent space as the
            // anchor's anchoredPosition.
            arrow.SetParent(diePositionUp.parent);
            minArrowY = diePositionUp.anchoredPosition.y - arrow.rect.height * 0.65f; 
        }
        else
        {
            board.die.setPosition(diePositionBottom.position);
            diePositionUp.gameObject.SetActive(true);
            BottomLeave.SetActive(false);

            arrow.localScale = new Vector3(1, 1, 1);
            arrow.SetParent(diePositionBottom.parent);
            minArrowY = diePositionBottom.anchoredPosition.y + arrow.rect.height * 1.8f; 
        }


        // Snap to the new base now, so the arrow does not show at the old side until the next
        // Update.
        arrow.anchoredPosition = new Vector2(arrow.anchoredPosition.x, minArrowY);
    }

    /// <summary>
    /// Offline games push the top panel down by half its height plus the notch, hide the bottom
    /// Panel B and lower the board to y −1. Online games lift the bottom panel by half its height
    /// plus the notch and raise the board to y 1. Any other game type leaves the panels untouched.
    /// </summary>
    public void placeUI()
    {
        RectTransform topPanel = transform.Find("TopPanel").GetComponent<RectTransform>();
		RectTransform bottomPanel = transform.Find("BottomPanel").GetComponent<RectTransform>();

        switch (board.gameLogic.gameType)
        {
            case GameType.Singleplayer:
            case GameType.LocalMultiplayer:
                topPanel.anchoredPosition = new Vector2(topPanel.anchoredPosition.x, -topPanel.rect.height / 2 - MUtils.notchTopSpace());
                bottomPanel.anchoredPosition = new Vector2(bottomPanel.anchoredPosition.x, MUtils.notchBottomSpace());
                bottomPanel.Find("Panel B").gameObject.SetActive(false);
                board.transform.position = new Vector3(0, -1, 0);
                break;
            case GameType.OnlineMultiplayer:
                topPanel.anchoredPosition = new Vector2(topPanel.anchoredPosition.x, -MUtils.notchTopSpace());
                bottomPanel.anchoredPosition = new Vector2(bottomPanel.anchoredPosition.x, bottomPanel.rect.height / 2 + MUtils.notchBottomSpace());
                board.transform.position = new Vector3(0, 1, 0);
                break;
        }

        powerupsButton.SetActive(board.gameLogic.isPowerupsEnabled);

        board.die.setPosition();

        for (int i = 0; i < playerUIs.Length; i++)
        {
            // Each panel gets its slot number, the same index positionDice receives for that turn.
            playerUIs[i].placeUI(i, surroundMode);
        }
    }

    public void makeMessageUIs()
    {
        int defaultEnd;
        // Counts the leading zero-cost entries. With the table above this stops at 27, so text
        // buttons cover indices 1 to 26 and the emoji section covers 27 to the end.
        for (defaultEnd = 0; Message.messages[defaultEnd].cost == 0; defaultEnd++);

        makeMessageUIs(2, 1, defaultEnd, buttonPrefab, scrollContentText);
        makeMessageUIs(1, defaultEnd, Message.messages.Length, emojiPrefab, scrollContentEmoji);

        // Sets the ease target to minus one text-section height; Update slides the message panel
        // there.
        setMessageSection(-1);

        refreshCustomChat();
    }

    /// <summary>
    /// Packs buttons left to right into rows, with previousXs holding each row's next free x. Free
    /// items go round-robin down the rows, so consecutive items share a column step. Example: a
    /// height of 100, 2 rows and padding 5 give a row height of (100 − 15) / 2 = 42.5, with centres
    /// at y 26.25 and 73.75. A costed item starts at the largest x of any row, sits in the first
    /// row's band and ends the column step.
    /// </summary>
    public void makeMessageUIs(int rows, int start, int end, RectTransform prefab, RectTransform scrollView)
    {
        float scrollHeight = scrollView.rect.height;
        float padding = 5;
        float localRowHeight = (scrollHeight - padding * (rows + 1)) / rows;
        // The step limit comes from the whole table length plus two, not from end − start. The i
        // >= end check below stops placement early. Example: 63 entries and 2 rows give 34 steps,
        // or 68 slots for 26 buttons.
        int totalYSteps = Mathf.CeilToInt((float)Message.messages.Length / (float)rows) + 2;

        int i = start;
       
        float[] previousXs = new float[rows]; //keep track of x of items so ui doesn't overflow
        for (int ri = 0; ri < previousXs.Length; ri++)
            previousXs[ri] = padding;

        for (int y = 0; y < totalYSteps; y++)
        {
            for (int x = 0; x < rows; x++)
            {
                if (i >= end) break;

                bool expensive = GameUI.Message.messages[i].cost != 0;
                RectTransform rect = Instantiate(prefab, scrollView);
                Button button = rect.GetComponent<Button>();
				// Copy the index so each listener captures its own value instead of the shared
				// counter.
				int index = i;
                button.onClick.AddListener(() =>
                {
                    sendTextMessage(index);
                });

                Text text = rect.GetChild(0).GetComponent<Text>();
                text.text = GameUI.Message.messages[i].message.ToUpper();
                // Width fits the upper-cased label plus a margin of 30; height is the row height
                // computed above.
                rect.sizeDelta = new Vector2(text.preferredWidth + 30f, localRowHeight);

                float newX = expensive ? Mathf.Max(previousXs) : previousXs[x];
                Vector2 cellPos = new Vector2(newX + rect.sizeDelta.x / 2, (padding + rect.sizeDelta.y) * x + rect.sizeDelta.y / 2 + padding);
                if (expensive)
                {
                    cellPos.y = padding + rect.sizeDelta.y / 2;
                }
                rect.anchoredPosition = cellPos;

                previousXs[x] = cellPos.x + rect.sizeDelta.x / 2 + padding;

                i++;

                if (expensive) break;
            }
        }

        // The content width becomes the furthest row end, so the scroll view reaches exactly the
        // last button.
        float maxWidth = previousXs[0];
        for (int ri = 0; ri < previousXs.Length; ri++)
        {
            if (previousXs[ri] > maxWidth)
            {
                maxWidth = previousXs[ri];
            }
        }
			
        scrollView.sizeDelta = new Vector2(maxWidth, scrollView.sizeDelta.y);
    }

    public void refreshCustomChat()
    {
        // The custom text button is interactable only when gameLogic.isBuddyMatch() returns true.
        GameObject.Find("CustomChatButton").GetComponent<Button>().interactable = board.gameLogic.isBuddyMatch();
    }

    public void setMessageSection(int i)
    {
        // Example: i = −1 with a text-content height of 120 gives a target of −120.
        currentMessageUIPosition = scrollContentText.rect.height * i;
    }

    void Update()
    {
        if (shouldAnimateArrow())
        {
            if (!arrow.gameObject.activeSelf)
            {
                arrow.gameObject.SetActive(true);
            }
            Vector2 arrowPos = arrow.anchoredPosition;
            // With the defaults (10 and 5), PingPong gets time scaled by 50 and a length of 10. It
            // climbs 0 to 10 in 0.2 s and falls back, so the arrow bobs about 2.5 times a second
            // above minArrowY.
            arrowPos.y = Mathf.PingPong(Time.time * arrowYDelta * arrowSpeed, arrowYDelta) + minArrowY;
            arrow.anchoredPosition = arrowPos;

        }
        else
        {
            if (arrow.gameObject.activeSelf)
            {
                arrow.gameObject.SetActive(false);
            }
        }

        Vector2 end = new Vector2(messageUIParent.anchoredPosition.x, currentMessageUIPosition);
        // A factor of deltaTime × 15 closes about a quarter of the remaining gap per frame at 60
        // fps, giving an ease-out toward the target.
        messageUIParent.anchoredPosition = Vector2.Lerp(messageUIParent.anchoredPosition, end, Time.deltaTime * 15f);

        // Unity reports the Android back button as Escape, so both open the leave prompt.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
			leaveOnConfirm();
        }
    }

    /// <summary>
    /// The arrow shows on the hero's turn, or on any turn in local multiplayer, while the board's
    /// timer runs. It hides once the board is waiting for the team to choose a pawn move.
    /// </summary>
    private bool shouldAnimateArrow()
    {
        if (board.current == LudoBoard.heroIndex || board.gameLogic.gameType == GameType.LocalMultiplayer)
        {
            if (board.isTiming())
            {
                return !board.isWaitingForTeamForMove();
            }
        }
        return false;
    }

	/// <summary>
	/// This method does no coin check itself. Affordability only controls whether refreshPowerups
	/// leaves this button interactable.
	/// </summary>
	public void requesthigherNumbers()
	{
		SoundManager.manager.playButtonClickSfx();
		board.requesthigherNumbers();

        Dictionary<string, object> obj = new Dictionary<string, object>();
        obj.Add("PowerUp", "Boost");
        AnalyticsHandler.LogEvent("PowerUpUsed", obj);

        powerupsPanel.close();
	}

    /// <summary>
    /// Selection mode opens only if the hero can be immune; otherwise the panel just closes. The
    /// choice finishes when HumanTeam.raycastForImmunity calls finishImmunity.
    /// </summary>
    public void requestImmunity()
    {
		SoundManager.manager.playButtonClickSfx();
        if (board.canHeroBeImmune())
        {
            selectingImmunity = true;
            pawnSelectionPanel.open();
            Dictionary<string, object> obj = new Dictionary<string, object>();
            obj.Add("PowerUp", "Shield");
            AnalyticsHandler.LogEvent("PowerUpUsed", obj);
        }
        powerupsPanel.close();
    }

    public void finishImmunity(int index)
    {
        // Cleared first, so later taps go back to normal roll and move handling.
        selectingImmunity = false;
        board.requestImmunity(index);
        pawnSelectionPanel.close();
    }

    public void powerupsButtonPressed()
    {
		SoundManager.manager.playButtonClickSfx();

        // Refresh before opening, so the balance and button states shown are current.
        refreshPowerups();
        if (powerupsPanel.gameObject.activeSelf)
        {
            powerupsPanel.close();
        }
        else
        {
            powerupsPanel.open();
        }
    }

    private void refreshPowerups()
    {
        coinBalanceText.text = "COIN BALANCE: " + PlayerInfo.myInfo.coins + "~";
        // Immunity needs the coins and a hero that can be immune. The buy-coins button appears
        // when either powerup cannot be bought.
        powerupButtons[immunityIndex].interactable = board.canPurchaseIM() && board.canHeroBeImmune();
        powerupButtons[higherNumbersIndex].interactable = board.canPurchaseHN();
        buyCoinsButton.SetActive(!board.canPurchaseIM() || !board.canPurchaseHN());
    }

    public void showGameEndedOnChancesEnd()
    {
        gameOverPanel.setChancesOver(PlayerInfo.myInfo, board);
    }

	public void showGameEnded(int playerPosition, uint coins)
	{
		// Offline modes clear their saved-game key, so the finished game is not left stored.
		if (board.gameLogic.gameType == GameType.Singleplayer)
		{
			Utils.prefs.set(LudoBoard.singleplayerGameKey, null);
		}
		else if (board.gameLogic.gameType == GameType.LocalMultiplayer)
		{
			Utils.prefs.set(LudoBoard.localMultiplayerGameKey, null);
		}

		gameOverPanel.set(playerPosition, coins, PlayerInfo.myInfo, board);
		arrow.gameObject.SetActive(false);
		
		Dictionary<string, object> obj = new Dictionary<string, object>();
		obj["GameType"] = "" + board.gameLogic.gameType;
		AnalyticsHandler.LogEvent("GameFinished", obj);
	}

    public void spectate()
    {
        gameOverPanel.GetComponent<UIAnimator>().close();
        gameOverPanel.fireworksAnimation.SetActive(false);
    }

    public void leaveOnConfirm()
    {
		SoundManager.manager.playSfx("ButtonClick");

        string message = "SURE YOU WANT TO LEAVE?";
        // The loss warning applies only online, after the match started, while the hero's team is
        // still Playing.
        if (board.gameLogic != null && board.gameLogic.gameType == GameType.OnlineMultiplayer && board.gameLogic.matchStarted && board.teamMap[LudoBoard.heroIndex].status == TeamStatus.Playing)
        {
            message = "LEAVING NOW WILL RESULT IN A LOSS!";
        }

        List<string> buttons = new List<string>();
        List<OnAlertButtonPressed> options = new List<OnAlertButtonPressed>();
        buttons.Add("LEAVE");
        buttons.Add("CANCEL");
        // Options pair with buttons by position: LEAVE runs leave, and CANCEL hides the native ad
        // shown alongside the alert.
        options.Add(new OnAlertButtonPressed(leave));
        options.Add(new OnAlertButtonPressed(() => {
            UniAds.shared.hideAd("fb_native");
        }));

        AlertPopup.showAlertH(message, "", buttons, options);
        UniAds.shared.showAd("fb_native", AdShowParameters.None);
    }

    public void leave()
    {
        GameType gameType = GameType.OnlineMultiplayer;
        // Online games quit the match. Offline games save state only while the game-over panel is
        // hidden, so a finished game stays cleared.
        if (board.gameLogic.gameType == GameType.OnlineMultiplayer)
        {
            board.gameLogic.quit();
            gameType = GameType.OnlineMultiplayer;
        }
        else if (!gameOverPanel.gameObject.activeSelf)
        {
            board.saveState();
            gameType = board.gameLogic.gameType;
        }

        Dictionary<string, object> obj = new Dictionary<string, object>();
        obj["GameType"] = "" + gameType;
        AnalyticsHandler.LogEvent("GameExit", obj);
        UniAds.shared.hideAd("fb_native");
        SceneManager.LoadScene("menu");
    }

    void OnApplicationQuit()
    {
        // Same save rule as leave, applied when the app closes.
        if (board.gameLogic.gameType != GameType.OnlineMultiplayer && !gameOverPanel.gameObject.activeSelf)
        {
            board.saveState();
        }
    }

	/// <summary>
	/// Coins are taken only for a costed message when no message is showing and the player can
	/// afford it. The canAfford check also keeps the unsigned subtraction from wrapping. Example:
	/// cost 20 with 15 coins sends nothing. Cost 20 with 35 coins leaves 15 coins and sends the
	/// message at cost 20.
	/// </summary>
	public void sendTextMessage(int index)
	{
        if (index == 0)
        {
            customMessageField.ActivateInputField();
            return;
        }

        Message message = Message.messages[index];
        Team myTeam = board.teamMap[LudoBoard.heroIndex];
        bool canAfford = PlayerInfo.myInfo.coins >= message.cost;
        if (message.cost > 0 && !myTeam.showingMessage() && canAfford)
        {
            PlayerInfo.myInfo.coins -= message.cost;
            AnalyticsHandler.LogEvent("EmojiTextUsed");
            GAnalytics.coinSubAnalytics((int)message.cost, "Emoji");
        }

        if (canAfford)
        {
            AnalyticsHandler.LogEvent("ChatMessageSent");
            sendTextMessage(message.message, (int)message.cost);
        }
	}

    public void sendTextMessage(string message)
    {
        sendTextMessage(message, 0);
    }

    public void sendTextMessage(string message, int cost)
    {
        Team myTeam = board.teamMap[LudoBoard.heroIndex]; 
        // One message at a time per hero team; empty or null text is dropped.
        if (myTeam.showingMessage() || string.IsNullOrEmpty(message)) return;

        board.gameLogic.sendTextMessage(myTeam, message, cost);
    }

    public void startMatch()
    {
        board.gameLogic.requestStartMatch();
    }

    public void roomStartedSuccessfully()
    {
        UniAds.shared.showAd("banner", AdShowParameters.TopBanner);
        matchWaitingUI.GetComponent<UIAnimator>().open();
        LudoGame game = board.gameLogic;

        // Two players hide the seats 1 and 3 steps from the player's colour, leaving the opposite
        // seat. This matches where refreshPlayerUIs puts the second player. Three players hide
        // only the seat 3 steps away.
        if (game.numberOfPlayers == 2)
        {
            int index = DirectionInstruction.next(game.selectedColorIndex, 1);
            playerInfos[index].gameObject.SetActive(false);
            index = DirectionInstruction.next(game.selectedColorIndex, 3);
            playerInfos[index].gameObject.SetActive(false);
        }
        else if (game.numberOfPlayers == 3)
        {
            int index = DirectionInstruction.next(game.selectedColorIndex, 3);
            playerInfos[index].gameObject.SetActive(false);
        }

        roomCodeText.text = "CODE: " + game.roomUUID;
    }

    public void roomStartedFailed()
    {

    }

    public void addedPlayer(PlayerInfo info)
    {
        refreshPlayerUIs();
    }

    public void lostPlayer(string uuid)
    {
        refreshPlayerUIs();
    }

    /// <summary>
    /// Own info is always first, followed by the others in the order the players dictionary
    /// enumerates them.
    /// </summary>
    private void refreshPlayerUIs()
    {
        foreach (PlayerInfoUI infoUI in playerInfos)
        {
            infoUI.clear();
        }

        LudoGame game = board.gameLogic;

        List<PlayerInfo> foundPlayers = new List<PlayerInfo>(game.players.Values);
        foundPlayers.Insert(0, PlayerInfo.myInfo);

        // With two players the opponent takes the seat 2 steps away, which roomStartedSuccessfully
        // leaves visible. Otherwise players fill consecutive steps from the player's own colour.
        if (foundPlayers.Count == 2)
        {
            playerInfos[game.selectedColorIndex].set(foundPlayers[0]);
            playerInfos[DirectionInstruction.next(game.selectedColorIndex, 2)].set(foundPlayers[1]);
        }
        else
        {
            for (int i = 0; i < foundPlayers.Count; i++)
            {
                playerInfos[DirectionInstruction.next(game.selectedColorIndex, i)].set(foundPlayers[i]);
            }
        }

        // Counts others plus self, with a minimum of 2. A player alone in the room still sees the
        // two-player first-place prize.
        int expectedPlayerCount = game.players.Count + 1;
        if (expectedPlayerCount < 2) expectedPlayerCount = 2;
        uint coinsWon = BetTierData.dataFor(game.betTier).coinsFor(expectedPlayerCount, 1);

        infoText.text = expectedPlayerCount + " PLAYERS - WINNER GETS " + coinsWon + "~";
        // The start button is offered outside Challenge matches when one or two others have
        // joined, for 2 or 3 players in all.
        startButton.SetActive(game.matchType != OnlineMatchType.Challenge && game.players.Count >= 1 && game.players.Count < 3);
    }

    public void matchStarted()
    {
        UniAds.shared.hideAd("banner");
        board.startGame();
        // In two-player matches that are not Friends matches, the buddy prompt opens only if the
        // single opponent is neither a buddy nor in the sent list.
        if (board.gameLogic.numberOfPlayers == 2 && board.gameLogic.matchType != OnlineMatchType.Friends)
        {
            List<PlayerInfo> foundPlayers = new List<PlayerInfo>(board.gameLogic.players.Values);
            if (!Utils.listContainsUUID(BuddiesUI.userBuddies, foundPlayers[0].uuid) && !Utils.listContainsUUID(BuddiesUI.sentList, foundPlayers[0].uuid))
            {
                chatPopup.SetActive(true);
                StartCoroutine(WaitAndClosePopup());
            }
        }

        powerupsButton.SetActive(false);
        matchWaitingUI.GetComponent<UIAnimator>().close();
    }

    public void cancelMatch()
    {
        board.gameLogic.quit();
    }

    /// <summary>
    /// Online text shows the prize for the next place, coinsFor(teams, done + 1), doubled in
    /// Challenge matches. Example: with 4 teams and 1 done it reads "Come 2nd". With 3 done, only
    /// last place remains and the text is blank. Singleplayer shows the fixed win amount until any
    /// team finishes.
    /// </summary>
    public void refreshGameInfoText()
    {
        int teamsDoneCount = board.teamsEnded().Count;
        int teamsCount = board.teamList.Count;

        if (board.gameLogic.gameType == GameType.Singleplayer)
        {
            if (teamsDoneCount == 0) { 
                gameInfoText.text = "Win and get " + LudoBoard.coinsForSingleplayerGameWin + "~!";
            }
            else
            {
                gameInfoText.text = "";
            }
        }
        else if (board.gameLogic.gameType == GameType.OnlineMultiplayer)
        {
            LudoGame game = board.gameLogic;
            uint coinsWon = BetTierData.dataFor(game.betTier).coinsFor(teamsCount, teamsDoneCount + 1);
            if (game.matchType == OnlineMatchType.Challenge)
            {
                coinsWon *= 2;
            }

            if (teamsDoneCount == 0)
            {
                gameInfoText.text = "Win and get " + coinsWon + "~!";
            }
            else 
            {
                if (teamsDoneCount < teamsCount - 1)
                {
                    if (teamsDoneCount == 1)
                    {
                        gameInfoText.text = "Come 2nd and get " + coinsWon + "~!";
                    }
                    if (teamsDoneCount == 2)
                    {
                        gameInfoText.text = "Come 3rd and get " + coinsWon + "~!";
                    }
                }
                else
                {
                    gameInfoText.text = "";
                }
            }
        }
        else
        {
            gameInfoText.text = "";
        }
    }
}
