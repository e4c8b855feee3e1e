/*
 * Drives the home screen: it gets the player's info, shows it and opens the game mode panels. On a
 * fresh launch, Start reads the stored uuid and key and either starts LoginUI or connects on a
 * background thread to send an info request. handleInfoRequest then shows the info, or falls back
 * to the copy saved under "ma_info". When player info is already in memory, Start skips connecting
 * and refreshes the screen directly. The connect panel and currentAnimator are shared, so an
 * online panel requested before setup opens once the info arrives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;

public class MainUI : MonoBehaviour
{

	/// <summary>
	/// Read from stored prefs in Start and passed to setAuth for the info request.
	/// </summary>
	public string uuid = "";
	public string authToken = "hello";

	public Image profilePictureDisplay;
	public Text usernameText;
	public Text coinsText;
	public ChallengePopupUI challengePopupUI;

	UIAnimator connectPanel;
	Text connectText;
	Text closeButtonText;

	/// <summary>
	/// While this is set, Escape does not open the quit prompt.
	/// </summary>
	public static bool popupActive;

	public Text[] onlinePlayersUI;
	UIAnimator currentAnimator;

	void Awake()
	{
		// Prefs are initialized and upgraded only when no store exists yet, so loading this scene
		// again keeps the same store.
		if (Utils.prefs == null)
		{
			Utils.initializeEncPrefs();
			Utils.upgradeStorage();
		}

		MUtils.setLocalNotification("Ludo One", "Haven't seen you for a while! Play Now!", 24);
	}

	void Start()
	{
		UniAds.shared.loadAds(false);
		AnalyticsHandler.Initialize();
		Application.targetFrameRate = 120;
		MUtils.setCameraRect(false, GetComponent<RectTransform>().sizeDelta.y / Camera.main.orthographicSize);

		SoundManager.manager.playMusic("GameMusicLoop");

		//for support of notched screens
		Vector2 pos = GameObject.Find("MyInfoContainer").GetComponent<RectTransform>().anchoredPosition;
		// Moves the info container down by the notch height.
		GameObject.Find("MyInfoContainer").GetComponent<RectTransform>().anchoredPosition = new Vector2(pos.x, pos.y - MUtils.notchTopSpace());

		RectTransform bottomDisplay = GameObject.Find("BottomButtons").GetComponent<RectTransform>();
		// Once the banner loads, the bottom buttons move up 130 units to make room for it.
		UniAds.shared.setOnLoadCallback("home_banner",
			() =>
		{
			Vector2 bottomDisplayPos = bottomDisplay.anchoredPosition;
			bottomDisplay.anchoredPosition = new Vector2(bottomDisplayPos.x, bottomDisplayPos.y + 130);
			UniAds.shared.showAd("home_banner", AdShowParameters.BottomBanner);
		});


		connectPanel = transform.Find("ConnectPanel").GetComponent<UIAnimator>();
		connectText = connectPanel.transform.Find("Text").GetComponent<Text>();
		closeButtonText = connectPanel.transform.Find("Button").GetChild(0).GetComponent<Text>();




		if (Ranks.ranks == null)
		{
			Ranks.tryLoadRanks();
		}

		if (!BetTierData.hasData())
		{
			BetTierData.tryLoadData();
		}

		LBClient.universal.loadPowerupCosts();

		LBClient.universal.setCustomErrorHandles(LBClientResult.ConnectFailed);

		// Info already in memory means it was loaded earlier in this run, so neither login nor an
		// info request is needed.
		if (PlayerInfo.myInfo != null)
		{
			if (LBClient.universal.isConnected)
				LBClient.universal.checkToUpdateOfflineUsage();
			checkForRankChange();
			UniAds.shared.hideAd("banner");
			// The interstitial shows on every other visit. The flag flips after each check: true
			// shows the ad and becomes false, then the next visit skips it and sets true again.
			if (UniAds.shared.interstitialMenuShow)
			{
				UniAds.shared.showAd("interstitial", AdShowParameters.None);
			}
			UniAds.shared.interstitialMenuShow = !UniAds.shared.interstitialMenuShow;
			RateUs.rateUs.RateUsNow();

			if (LBClient.universal.didInitialSetup)
			{
				onGotInfo();
			}
			else
			{
				setInfo();
			}

			return;
		}

		uuid = "";
		authToken = "";

		uuid = Utils.prefs.get<string>("playerUUID", "");
		authToken = Utils.prefs.get<string>("playerKey", "");

		Debug.Log("token: " + (string.IsNullOrEmpty(authToken) ? "missing" : "present"));

		// A missing uuid or key means no earlier registration was stored, so the login flow runs
		// instead.
		if (string.IsNullOrEmpty(uuid) || string.IsNullOrEmpty(authToken))
		{
			startLoginProcess();
			return;
		}

		//we have to connect and authentciate now

		attemptToSendInfoRequest();
	}

	void startLoginProcess()
	{
		GetComponent<LoginUI>().startLoginProcess();
	}

	void attemptToSendInfoRequest()
	{
		connectText.text = "CONNECTING...";
		closeButtonText.text = "PLAY OFFLINE";
		connectPanel.open();

		// The connect runs on the background thread. sendInfoRequest is queued back to the
		// foreground because it changes UI text.
		Threading.threading.runTaskInBackground(() =>
		{
			LBClient.universal.setCustomErrorHandles(LBClientResult.ConnectFailed);
			LBClient.universal.connect(true);

			Threading.threading.addForegroundTask(() =>
			{
				sendInfoRequest();
			});
		});
	}

	// Update is called once per frame
	void Update()
	{

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// On the login panel, Escape quits at once; elsewhere it asks first unless a popup is
			// open.
			if (transform.Find("LoginPanel").gameObject.activeInHierarchy)
			{
				StartCoroutine(closeApp());
			}
			else
			{
				if (!MainUI.popupActive) quitGame();
			}
		}
	}

	void sendInfoRequest()
	{
		// The panel stays open with a CLOSE button; cancelConnect, which closes it, can fall back
		// to the stored info.
		if (!LBClient.universal.isConnected)
		{
			connectText.text = "CONNECTION FAILED!\nPLEASE CHECK YOUR INTERNET CONNECTION";
			closeButtonText.text = "CLOSE";
			return;
		}
		LBClient.universal.setCustomErrorHandles(LBClientResult.TimeoutError, LBClientResult.ConnectFailed, LBClientResult.SendError);
		LBClient.universal.mapResponseFor("info_request", handleInfoRequest);
		LBClient.universal.setAuth(this.uuid, this.authToken);
		LBClient.universal.requestInfo();

	}


	void handleInfoRequest(LBClientResult result, JObject param)
	{

		if (result == LBClientResult.OK)
		{
			onGotInfo();

			// The panel is open only when attemptToSendInfoRequest started the request. In that
			// case, any online panel waiting in currentAnimator opens now.
			if (connectPanel.gameObject.activeSelf)
			{
				connectPanel.close();
				openCurrentAnimator();
			}
			return;
		}

		if (connectPanel.gameObject.activeSelf)
		{
			if (result == LBClientResult.TimeoutError) connectText.text = "CONNECTION TIMED OUT!\nPLEASE CHECK YOUR INTERNET CONNECTION";
			else connectText.text = "CONNECTION FAILED!\nPLEASE CHECK YOUR INTERNET CONNECTION";
			closeButtonText.text = "CLOSE";
		}
		// With no info in memory, the last saved copy is shown instead.
		if (PlayerInfo.myInfo == null)
		{
			loadStoredInfo();
		}
	}

	void loadStoredInfo()
	{
		JToken info = Utils.prefs.get<JToken>("ma_info", null);
		if (info != null)
		{
			PlayerInfo.myInfo = new PlayerInfo(info);
			setInfo();
		}
	}

	public void onGotInfo()
	{
		// Saved under the key that loadStoredInfo reads, so a later failed connection can still
		// show this data.
		PlayerInfo.myInfo.save("ma_info");
		setLivePlayers();

		OnlineMultiplayerUI[] uis = transform.GetComponentsInChildren<OnlineMultiplayerUI>();
		foreach (OnlineMultiplayerUI ui in uis)
			ui.setTier();

		setInfo();
		GetComponent<BuddiesUI>().setBuddiesUI();
		GetComponent<AdsUI>().refresh();
		GetComponent<SpinnerUI>().refresh(true);
		GetComponent<IAPs>().refreshIAPStatus();

		Utils.prefs.flushInBG();
	}

	public void checkForRankChange()
	{
		Rank currentRank = PlayerInfo.myInfo.rank;
		PlayerInfo.myInfo.computeRank();
		Rank newRank = PlayerInfo.myInfo.rank;

		// Any change in rank number, up or down, plays the sound and shows the rank panel with the
		// new and old ranks.
		if (currentRank.number != newRank.number)
		{
			//level up!!!

			Debug.Log("Rank up!");
			SoundManager.manager.playSfx("LevelUp");
			transform.Find("RankUpPanel").GetComponent<RankUpPanel>().showRankUp(newRank, currentRank);
		}
	}

	public void setInfo()
	{
		PlayerInfo.myInfo.setPicture(profilePictureDisplay);
		// Shows the uuid on the first line and the rank name below it in smaller yellow rich text.
		usernameText.text = PlayerInfo.myInfo.uuid + "\n" + "<color=#EFEF00><size=27>" + PlayerInfo.myInfo.rank.name() + "</size></color>";
		coinsText.text = "" + PlayerInfo.myInfo.coins;
		AnalyticsHandler.identifyUser(PlayerInfo.myInfo.uuid);
	}

	public void SetInfoForEditProfile()
	{
		PlayerInfo.myInfo.setPicture(profilePictureDisplay);
	}

	public void displayInfo()
	{
		if (PlayerInfo.myInfo == null) return;

		PlayerInfoDisplay.displayInfo(PlayerInfo.myInfo, PlayerInfoDisplayType.Mine);
	}


	public void openComputerPanel(UIAnimator animator)
	{
		UniAds.shared.showAd("banner", AdShowParameters.TopBanner);
		openPanel(animator, LudoBoard.singleplayerGameKey);
	}

	public void openLocalMultiplayerPanel(UIAnimator animator)
	{
		UniAds.shared.showAd("banner", AdShowParameters.TopBanner);
		openPanel(animator, LudoBoard.localMultiplayerGameKey);
	}

	public void openSettingPanel(UIAnimator animator)
	{
		UniAds.shared.showAd("banner", AdShowParameters.TopBanner);
		animator.open();
	}

	/// <summary>
	/// When a saved game exists under key, asks whether to start over or continue. Buttons and
	/// handlers match by position: NEW GAME opens the panel, CONTINUE rebuilds the saved game and
	/// loads the game scene, and CANCEL hides the banner.
	/// </summary>
	public void openPanel(UIAnimator animator, string key)
	{
		JObject savedGame = Utils.prefs.get<JObject>(key, null);

		if (savedGame != null)
		{
			List<string> actionButtons = new List<string>();
			List<OnAlertButtonPressed> onPress = new List<OnAlertButtonPressed>();

			actionButtons.Add("NEW GAME");
			actionButtons.Add("CONTINUE");
			actionButtons.Add("CANCEL");

			onPress.Add(() =>
			{
				animator.open();
				UniAds.shared.showAd("banner", AdShowParameters.TopBanner);
			});

			onPress.Add(() =>
			{

				LudoGame.currentGame = new LudoGame(savedGame);
				SoundManager.manager.musicSound.Stop();
				SceneManager.LoadScene("game");

			});

			onPress.Add(() =>
			{
				UniAds.shared.hideAd("banner");
			});

			AlertPopup.showAlertV("SAVED GAME", "YOU HAVE A SAVED GAME, CONTINUE?", actionButtons, onPress);

			return;
		}

		animator.open();
	}

	public void openOnlinePanel(UIAnimator animator)
	{
		currentAnimator = animator;

		// Before initial setup, the panel is remembered here and opened by handleInfoRequest after
		// a successful info request.
		if (!LBClient.universal.didInitialSetup)
		{
			attemptToSendInfoRequest();
		}
		else
		{
			UniAds.shared.showAd("banner", AdShowParameters.TopBanner);
			openCurrentAnimator();
		}
	}

	void openCurrentAnimator()
	{
		if (currentAnimator != null) currentAnimator.open();
		// Cleared so a stored panel opens at most once.
		currentAnimator = null;
	}

	public void cancelConnect()
	{
		connectPanel.close();
		Camera.main.GetComponent<Share>().Screenshot(false, 0.5f);
		UniAds.shared.hideAd("banner");

		// Playing offline shows the saved info if nothing is loaded.
		if (PlayerInfo.myInfo == null) loadStoredInfo();
	}

	public void setLivePlayers()
	{
		// Needs at least four Text entries, in the order local, online, offline, friends.
		onlinePlayersUI[0].text = "" + OnlinePlayers.localMultiplayer + " PLAYERS";
		onlinePlayersUI[1].text = "" + OnlinePlayers.onlineMultiplayer + " PLAYERS";
		onlinePlayersUI[2].text = "" + OnlinePlayers.offline + " PLAYERS";
		onlinePlayersUI[3].text = "" + OnlinePlayers.friends + " PLAYERS";

	}
	public void quitGame()
	{
		List<string> actionButtons = new List<string>();
		List<OnAlertButtonPressed> onPress = new List<OnAlertButtonPressed>();

		actionButtons.Add("YES");
		actionButtons.Add("NO");

		onPress.Add(() =>
		{
			StartCoroutine(closeApp());
		});
		onPress.Add(() => { UniAds.shared.hideAd("fb_native"); });

		AlertPopup.showAlertH("ARE YOU SURE?", "", actionButtons, onPress);
		// The native ad shows together with the prompt; NO hides it, and YES hides it inside
		// closeApp.
		UniAds.shared.showAd("fb_native", AdShowParameters.None);
	}

	void OnApplicationQuit()
	{
		Utils.prefs.flush();
		Debug.Log("saved data");
	}

	IEnumerator closeApp()
	{
		UniAds.shared.hideAd("fb_native");
		LBClient.universal.close();
		Threading.threading.closeBGThread();
		// Waits one second after closing the connection and the background thread, then quits.
		yield return new WaitForSeconds(1);
		Application.Quit();

	}
}
