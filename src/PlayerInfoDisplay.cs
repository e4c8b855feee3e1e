/*
 * Shows a player's profile popup built from a PlayerInfo. displayInfo loads the prefab once,
 * clones it onto the scene canvas and sets the display type before calling set, so that setButtons
 * can pick a button layout. set fills in the rank, win and loss counts, coins and a rank progress
 * bar. setButtons then builds one button for other players or two for the local player and
 * buddies, and wires each one to a buddy, challenge or Facebook action. The Facebook path runs
 * from fbLoginResult through the server connect request to handleConnectToFB, which hides the
 * connect button on success.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using System.Collections.Generic;

public class PlayerInfoDisplay : MonoBehaviour
{
    public Image profilePicture;
    public Text titleText;
    public Text winsLeftText;
    public Image progressBar;
    public Text infoText;
    public Text powerupsText;
    public Text rankText;
    public Text winsText;
    public Text lossesText;

    public Button button0;

    public PlayerInfoDisplayType type;

    /// <summary>
    /// Holds the buttons that setButtons builds; handleConnectToFB relies on index 1 being the
    /// Facebook connect button in the Mine layout.
    /// </summary>
    private Button[] buttons;
    private PlayerInfo info;

    /// <summary>
    /// Each channel is divided by 255 to map 0–255 components into Unity's 0–1 color range.
    /// </summary>
    private Color defaultColor = new Color(29/255.0f, 219/255.0f, 243/255.0f);
    private Color yellowColor = new Color(243/255.0f, 219/255.0f, 29/255.0f);
    private Color fbColor = new Color(66/255.0f, 103/255.0f, 178/255.0f);

    /// <summary>
    /// Prefab cache shared by all instances, loaded lazily on the first displayInfo call.
    /// </summary>
    private static GameObject popup;

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public virtual void set(PlayerInfo info)
    {
        this.info = info;
        titleText.text = info.uuid;
        int lbPos = info.leaderboardPosition;
        infoText.text = "🏆 " + lbPos + "\n" + info.coins + "~\n" + info.coinsWon + "~ WON";

        rankText.text = info.rank.name().ToUpper();
        Rank nextRank = Ranks.rankAfter(info.rank);
        // Becomes negative once wins pass the next rank's threshold, and that case is shown as
        // maxed out; with the next rank at 25 wins and 16 wins, this gives 9.
        int winsLeft = nextRank.winsNeeded - info.wins;
        if (winsLeft >= 0)
        {
            winsLeftText.text = winsLeft + " WIN" + MUtils.suffixForQuantity(winsLeft) + " TO RANK UP!";
        }
        else
        {
            winsLeftText.text = "MAXED OUT!";
        }
        
        // Progress is measured within the current rank band: with the current rank at 10 wins, the
        // next at 25 and 16 wins, the fraction is (16 - 10) / 15 = 0.4.
        int totalWinsNeededToRankUp = nextRank.winsNeeded - info.rank.winsNeeded;
        float winsCompletedFraction = (1.0f * (info.wins - info.rank.winsNeeded)) / totalWinsNeededToRankUp;
        progressBar.fillAmount = winsCompletedFraction;

        winsText.text = info.wins + " WIN" + MUtils.suffixForQuantity(info.wins);
        lossesText.text = info.losses + " LOSS" + MUtils.suffixForQuantity("ES", info.losses);

        info.setPicture(profilePicture);

        // Runs after info is stored, because the button callbacks read this.info when clicked.
        setButtons();
        
    }

    private void setButtons()
    {
        // Regular mode shows one button whose state is chosen in this order: own profile hides it,
        // a sent request disables it, a pending incoming request offers accept, a non-buddy offers
        // add, and an existing buddy hides it.
        if (type == PlayerInfoDisplayType.Regular)
        {
            buttons = new Button[1];
            buttons[0] = button0;
            if (info.uuid == PlayerInfo.myInfo.uuid)
            {
                buttons[0].gameObject.SetActive(false);
            }
            else if (Utils.listContainsUUID(BuddiesUI.sentList, info.uuid))
            {
                setButtonParameters(buttons[0], "SENT REQUEST", null, defaultColor);
            }
            else if (Utils.listContainsUUID(BuddiesUI.pendingBuddies, info.uuid))
            {
                // After accepting, the same button is relabelled and made non-interactable through
                // the null task.
                setButtonParameters(buttons[0], "ACCEPT BUDDY REQUEST", new Task(() =>
                {
                    BuddiesUI.AcceptBuddyRequest(info);
                    setButtonParameters(buttons[0], "ACCEPTED", null, defaultColor);
                    SoundManager.manager.playButtonClickSfx();
                }), defaultColor);
            }
            else if (!Utils.listContainsUUID(BuddiesUI.userBuddies, info.uuid))
            {
                setButtonParameters(buttons[0], "ADD BUDDY!", new Task(() =>
                {
                    BuddiesUI.SendBuddyRequest(info);
                    setButtonParameters(buttons[0], "SENT REQUEST", null, defaultColor);
                    SoundManager.manager.playButtonClickSfx();
                }), defaultColor);
            }
            else
            {
                buttons[0].gameObject.SetActive(false);
            }
        }
        else if (type == PlayerInfoDisplayType.Mine)
        {
            // Mine mode reuses button0 for changing the picture and clones a second button for
            // Facebook.
            buttons = new Button[2];
            setButtonParameters(button0, "CHANGE DISPLAY PICTURE", new Task(delegate()
            {
                SoundManager.manager.playButtonClickSfx();
                UIAnimator animator = GameObject.FindObjectOfType<Canvas>().transform.Find("EditProfile").GetComponent<UIAnimator>();
                GameObject.FindObjectOfType<MainUI>().openOnlinePanel(animator);
                // Closes this popup after opening the EditProfile panel found under the scene's
                // Canvas.
                GetComponent<UIAnimator>().close();
            }), yellowColor);
            buttons[0] = button0;
            buttons[1] = createButton("CONNECT TO FACEBOOK", new Task(() => 
            {
                FB.LogInWithReadPermissions(LoginUI.fbPerms, fbLoginResult);
            }), fbColor);
            // The connect button is hidden when Facebook is already logged in or the client has
            // not finished its initial setup.
            if (FB.IsLoggedIn || !LBClient.universal.didInitialSetup)
            {
                buttons[1].gameObject.SetActive(false);
            }
        }
        else if (type == PlayerInfoDisplayType.Buddy)
        {
            buttons = new Button[2];
            setButtonParameters(button0, "CHALLENGE!", new Task(challengeBuddy), yellowColor);
            buttons[0] = button0;
            // Buddy mode puts the challenge action on button0 and adds a cloned remove button with
            // its own tint.
            buttons[1] = createButton("REMOVE BUDDY", new Task(removeBuddyPopup), new Color(245/255.0f, 20/255.0f, 20/255.0f));
        }
    }

    /// <summary>
    /// A null task leaves the button non-interactable. A non-null task first removes all listeners,
    /// so repeated calls on the reused button0 don't stack handlers; interactable is not set back
    /// to true here.
    /// </summary>
    private void setButtonParameters(Button button, string txt, Task task, Color color)
    {
        if (task != null)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(task.Invoke);
        }
        else
        {
            button.interactable = false;
        }
        button.GetComponent<Image>().color = color;
        setText(button, txt);
    }

    private void setText(Button button, string txt)
    {
        // Expects the label Text to be the button's first child.
        button.transform.GetChild(0).GetComponent<Text>().text = txt;
    }

    private Button createButton(string txt, Task task, Color color)
    {
        Transform parent = button0.transform.parent;
        // Clones button0 under the same parent, so the copy shares its layout and then gets its
        // own label, color and listener.
        Button newButton = Instantiate(button0, parent);
        setButtonParameters(newButton, txt, task, color);
        return newButton;
    }

    private void challengeBuddy()
    {
        // Opens a new multiplayer challenge UI aimed at this player's uuid.
        GameObject.FindObjectOfType<MainUI>().challengePopupUI.newChallengeMultiplayerUI().setProperties(null, 0, info.uuid);
    }

    private void removeBuddyPopup()
    {
        string message = "ARE YOU SURE YOU WANT TO REMOVE " + info.uuid + " AS YOUR BUDDY?";
        var buttonNames = new List<string> { "YES", "NO" };
        // Callbacks match buttonNames by position: YES removes the buddy and rebuilds the buddies
        // list, and NO has no callback.
        var buttonCallbacks = new List<OnAlertButtonPressed>
        {
            delegate
            {
                BuddiesUI.RemoveBuddy(info.uuid);
                GameObject.FindObjectOfType<BuddiesUI>().setBuddiesUI();
            },
            null
        };
        AlertPopup.showAlertH("BUDDY REMOVE", message, buttonNames, buttonCallbacks);
    }

    private void fbLoginResult(ILoginResult loginResult)
    {
        // Counts as a failure when the login is cancelled, when an error string is present, or
        // when the SDK still reports no login.
        if (loginResult.Cancelled || !string.IsNullOrEmpty(loginResult.Error) || !FB.IsLoggedIn)
        {
            AlertPopup.showErrorAlert("LOGIN FAILED!", loginResult.Error, null);
        }
        else
        {
            string token = loginResult.AccessToken.TokenString;
            // Custom error handling is cleared and handleConnectToFB is registered for the
            // connect_fb response before the token is sent, so the reply has a handler; the
            // working screen stays up until that handler hides it.
            LBClient.universal.setCustomErrorHandles(new LBClientResult[] { });
            LBClient.universal.mapResponseFor("connect_fb", handleConnectToFB);
            LBClient.universal.connectPlayerToFB(token);
            WorkingScreen.instance.show("WORKING...");
        }
    }

    private void handleConnectToFB(LBClientResult result, Newtonsoft.Json.Linq.JObject param)
    {
        // The UI changes are queued as a foreground task instead of running directly in the
        // response callback.
        Threading.threading.addForegroundTask(new Task(delegate()
        {
            WorkingScreen.instance.hide();
            if (result == LBClientResult.Success)
            {
                AlertPopup.showErrorAlert("SUCCESS!", "Successfully connected to Facebook", null);
                BuddiesUI.getFBFriends(new Task(delegate()
                {
                    GameObject.FindObjectOfType<BuddiesUI>().RefreshBuddyList();
                }));
                buttons[1].gameObject.SetActive(false);
            }
            else
            {
                // On failure the Facebook session is logged out, so the SDK login state does not
                // stay ahead of the server link; the connect button stays visible.
                FB.LogOut();
            }
        }));
    }

    public static void displayInfo(PlayerInfo info, PlayerInfoDisplayType type)
    {
        if (popup == null)
        {
            loadPopup();
        }
        Transform canvasTransform = GameObject.Find("Canvas").transform;
        PlayerInfoDisplay display = GameObject.Instantiate(popup, canvasTransform).GetComponent<PlayerInfoDisplay>();
        // type is set before set because set calls setButtons, which branches on it.
        display.type = type;
        display.set(info);
    }

    public static Sprite getDefaultProfilePicture()
    {
        // The first avatar image serves as the default picture.
        return PPLoader.loader.avatarImages[0];
    }

    private static void loadPopup()
    {
        popup = Resources.Load<GameObject>("PlayerInfoDisplay");
    }

}
