/*
 * Drives the menu scene through the shared Harness and checks registration, sign-in, profile,
 * settings, quitting, ranks, the daily reward and the leaderboards against an in-process server.
 * Each test boots, registers players with Harness.Register, then sends text commands ("call",
 * "click", "key") and polls with Harness.Until until the UI or PlayerInfo.myInfo reaches the
 * expected state. Boot returns a directory, and passing it to a later Boot relaunches with the
 * same stored prefs, so a test can check what survives a restart. Static state such as
 * PlayerInfo.myInfo, the BuddiesUI lists, FB.TestUserId and Utils.prefs carries over between
 * steps, which is why most checks wait on it before asserting.
 */
using System;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Account and menu jobs 1-11: the menu scene as host/ builds it, against the in-process server stand-in.
public class AccountMenuTests
{
	/// <summary>
	/// Path prefix of the instantiated player-info popup; tests append child names such as WinsText
	/// or Buttons/Button to it.
	/// </summary>
	const string Profile = "Canvas/PlayerInfoDisplay(Clone)/";

	[Fact]
	public void GuestRegistrationChecksTheNameAndKeepsTheLogin()
	{
		// The taken name is registered in its own boot first, so the second boot starts again at
		// the login screen and its registration hits the duplicate-name check.
		string taken = Harness.UniqueName("taken");
		Harness.Boot();
		Harness.Register(taken);
		Harness.Boot();
		Harness.Run("call LoginUI registerAsGuest");
		// As in the profile test below, toggle #n selects avatar n-1, which is why the finished
		// account reports ppIndex2.
		Harness.Run("click Canvas/LoginPanel/RegistrationSection/Avatars/AvatarToggle(Clone)#3");
		// Each rejected name must raise its own alert: 3 characters is under the minimum of 4, 16
		// is over the maximum, and the third is already registered.
		foreach (var (name, alert) in new[] { ("abc", "Username should be at least 4 characters!"),
			("abcdefghijklmnop", "Username should be at most 16 characters!"), (taken, "That username is already taken!") })
		{
			Harness.Run("call LoginUI setUsername " + name);
			Harness.Run("call LoginUI continueButtonPressed");
			Harness.Until(() => Harness.Shows(alert), 5, alert);
			// The alert is dismissed before the next attempt, so only one popup is ever on screen
			// when Shows is checked.
			Harness.Run("click Canvas/AlertPopup(Clone)/ButtonsH/Button0");
		}
		// None of the rejected names produced an account.
		Assert.Null(PlayerInfo.myInfo);

		string mine = Harness.UniqueName("guest");   // 15 characters: the longest allowed
		Harness.Run("call LoginUI setUsername " + mine);
		Harness.Run("call LoginUI continueButtonPressed");
		// The coins text is empty until the login completes, so it serves as the signal that the
		// menu is filled in.
		Harness.Until(() => Text("Canvas/MyInfoContainer/CoinsText") != "");
		Assert.False(Program.Find("Canvas/LoginPanel").activeSelf);
		// The username label carries the rank title as rich-text markup, and a new player starts
		// at BEGINNER.
		Assert.Equal(mine + "\n<color=#EFEF00><size=27>BEGINNER</size></color>", Text("Canvas/MyInfoContainer/UsernameText"));
		Assert.Equal("" + PlayerInfo.myInfo.coins, Text("Canvas/MyInfoContainer/CoinsText"));
		Assert.Equal("ppIndex2", PlayerInfo.myInfo.profilePictureUrl);
		// The login is kept in prefs: the UUID is the chosen name and the key is 32 characters
		// long.
		Assert.Equal(mine, Utils.prefs.get<string>("playerUUID", ""));
		Assert.Equal(32, Utils.prefs.get<string>("playerKey", "").Length);
		Harness.NoExceptions();
	}

	[Fact]
	public void FacebookSignInRegistersANewAccountAndLogsAKnownOneStraightIn()
	{
		Harness.Boot();
		string fbId = Harness.UniqueName("fb");
		// FB.TestUserId decides which Facebook user the sign-in returns; an unknown id leads to
		// the registration section instead of a login.
		FB.TestUserId = fbId;
		Harness.Run("call LoginUI registerWithFB");
		Harness.Until(() => Program.Find("Canvas/LoginPanel/RegistrationSection").activeSelf);
		var avatar = Program.Find("Canvas/LoginPanel/RegistrationSection/AvatarImage").GetComponent<Image>();
		// The avatar is preset to the Facebook picture, whose sprite is named by its URL.
		Assert.Equal(Utils.ppUrlForFBUser(fbId), avatar.sprite.name);
		string name = Harness.UniqueName("fbnew");
		Harness.Run("call LoginUI setUsername " + name);
		Harness.Run("call LoginUI continueButtonPressed");
		Harness.Until(() => PlayerInfo.myInfo != null);
		Assert.Equal(Utils.ppUrlForFBUser(fbId), PlayerInfo.myInfo.profilePictureUrl);
		string firstKey = Utils.prefs.get<string>("playerKey", "");

		// A second sign-in with the same Facebook id finds the account and skips registration.
		Harness.Boot();
		FB.TestUserId = fbId;
		Harness.Run("call LoginUI registerWithFB");
		Harness.Until(() => PlayerInfo.myInfo != null);
		// A few frames let the menu settle before the screen is searched for ERROR.
		Harness.Frames(5);
		Assert.Equal(name, PlayerInfo.myInfo.uuid);
		Assert.False(Program.Find("Canvas/LoginPanel").activeSelf);
		Assert.DoesNotContain("ERROR", Harness.Screen);
		string key = Utils.prefs.get<string>("playerKey", "");
		// Each login stores a fresh key, so the key differs from the one saved at registration
		// while the UUID stays the same.
		Assert.NotEqual(firstKey, key);
		Assert.Equal(name, Utils.prefs.get<string>("playerUUID", ""));
	}

	[Fact]
	public void ReturningStartConnectsOrFallsBackToTheStoredProfileOffline()
	{
		string dir = Harness.Boot();
		string name = Harness.UniqueName("back");
		Harness.Register(name);

		// A relaunch with the stored login connects on its own; the connect panel keeps its
		// CONNECTING... text but ends up hidden.
		Harness.Boot(dir);
		Harness.Until(() => PlayerInfo.myInfo != null);
		Assert.Equal("CONNECTING...", Text("Canvas/ConnectPanel/Text"));
		Assert.False(Program.Find("Canvas/ConnectPanel").activeSelf);
		Assert.False(Program.Find("Canvas/LoginPanel").activeSelf);
		Assert.StartsWith(name, Text("Canvas/MyInfoContainer/UsernameText"));

		// With the server unreachable, the connection fails with a CLOSE button and no myInfo, yet
		// after cancelConnect the stored profile still fills the name and a computer game still
		// starts.
		Offline(() =>
		{
			Harness.Boot(dir, false);
			Harness.Until(() => Harness.Shows("CONNECTION FAILED!"));
			Assert.Contains("button Canvas/ConnectPanel/Button \"CLOSE\"", Harness.Screen);
			Assert.Null(PlayerInfo.myInfo);
			Harness.Run("call MainUI cancelConnect");
			Assert.StartsWith(name, Text("Canvas/MyInfoContainer/UsernameText"));
			Harness.Run("call ComputerGameUI play");
			Harness.Until(() => UnityEngine.Object.FindObjectOfType<LudoBoard>() != null);
		});
		Harness.NoExceptions();
	}

	[Fact]
	public void OwnProfilePopupConnectsToFacebookAndChangesThePicture()
	{
		string dir = Harness.Boot();
		Harness.Register(Harness.UniqueName("prof"));
		FB.TestUserId = Harness.UniqueName("fb");
		// Two wins with 3 still needed means 2 of 5 toward the next rank, which gives the 0.4 fill
		// of the progress bar.
		PlayerInfo.myInfo.wins = 2;
		Harness.Run("call MainUI displayInfo");
		Assert.Equal("3 WINS TO RANK UP!", Text(Profile + "WinsLeftText"));
		Assert.Equal("2 WINS", Text(Profile + "WinsText"));
		Assert.Equal("0 LOSSES", Text(Profile + "LossesText"));
		Assert.Equal(0.4f, Program.Find(Profile + "ProgressBar").GetComponent<Image>().fillAmount, 3);
		Assert.Contains("\"CONNECT TO FACEBOOK\"", Harness.Screen);

		// Button(Clone) is the CONNECT TO FACEBOOK button; after SUCCESS it is hidden and the
		// working screen is closed.
		Harness.Run("click " + Profile + "Buttons/Button(Clone)");
		Harness.Until(() => Harness.Shows("SUCCESS!"));
		Assert.False(Program.Find(Profile + "Buttons/Button(Clone)").activeSelf);
		Assert.False(WorkingScreen.instance.gameObject.activeSelf);
		Harness.Run("click Canvas/AlertPopup(Clone)/ButtonsH/Button0");

		// Job 5: CHANGE DISPLAY PICTURE, an avatar, DONE.
		Harness.Run("click " + Profile + "Buttons/Button");
		Harness.Frames(10);
		Assert.True(Program.Find("Canvas/EditProfile").activeSelf);
		// Toggle #5 is avatar index 4, so both the sprite and the stored URL (ppIndex4) use 4.
		Harness.Run("click Canvas/EditProfile/Avatars/AvatarToggle(Clone)#5");
		Harness.Run("call EditPPUI endEditingProfilePicture");
		var avatars = PPLoader.loader.avatarImages;
		Assert.Same(avatars[4], Program.Find("Canvas/MyInfoContainer/ImageMask/ProfilePicture").GetComponent<Image>().sprite);
		// The relaunch shows that the picture choice persists and is reapplied to the menu image.
		Harness.Boot(dir);
		Harness.Until(() => PlayerInfo.myInfo != null);
		Assert.Equal("ppIndex4", PlayerInfo.myInfo.profilePictureUrl);
		Assert.Same(avatars[4], Program.Find("Canvas/MyInfoContainer/ImageMask/ProfilePicture").GetComponent<Image>().sprite);
	}

	[Fact]
	public void SettingsKeepTheSoundChoicesOpenTheUrlsAndLogOut()
	{
		string dir = Harness.Boot();
		Harness.Register(Harness.UniqueName("set"));
		Harness.Run("click Canvas/BottomButtons/SettingsButton");
		Assert.True(SoundManager.manager.musicSound.isPlaying);
		Harness.Run("click Canvas/SettingsPanel/MusicToggle");
		Harness.Run("click Canvas/SettingsPanel/SfxToggle");
		// The fallback passed to get is 1, so reading 0 proves the toggle stored 0.
		Assert.Equal(0, Utils.prefs.get<int>("Music", 1));
		Assert.Equal(0, Utils.prefs.get<int>("Sfx", 1));
		Assert.False(SoundManager.manager.musicSound.isPlaying);
		// The played clips are cleared first so that only this button click is counted; with sound
		// effects off it plays nothing.
		PlayerLoop.PlayedClips.Clear();
		SoundManager.manager.playButtonClickSfx();
		Assert.Empty(PlayerLoop.PlayedClips);

		// The running player loop is ended before the relaunch from the same directory.
		PlayerLoop.Quit();
		Harness.Boot(dir);
		Harness.Until(() => PlayerInfo.myInfo != null);
		Assert.False(SoundManager.manager.musicSound.isPlaying);
		Assert.False(Program.Find("Canvas/SettingsPanel/MusicToggle").GetComponent<Toggle>().isOn);
		Harness.Run("click Canvas/BottomButtons/SettingsButton");
		Harness.Run("click Canvas/SettingsPanel/MusicToggle");
		// Here the fallback is 0, so reading 1 proves that turning the toggle back on stored 1.
		Assert.Equal(1, Utils.prefs.get<int>("Music", 0));
		Assert.True(SoundManager.manager.musicSound.isPlaying);

		Harness.Run("click Canvas/SettingsPanel/FeedbackButton");
		Assert.StartsWith("mailto:", PlayerLoop.LastOpenedUrl);
		Harness.Run("click Canvas/SettingsPanel/TermsButton");
		Assert.StartsWith("https://", PlayerLoop.LastOpenedUrl);
		// Logging out returns to the login screen and clears both stored credentials.
		Harness.Run("click Canvas/SettingsPanel/LogoutButton");
		Assert.Contains("PLAY AS GUEST", Harness.Screen);
		Assert.Equal("", Utils.prefs.get<string>("playerUUID", ""));
		Assert.Equal("", Utils.prefs.get<string>("playerKey", ""));
	}

	[Fact]
	public void BackKeyAsksOnceAndYesQuits()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("quit"));
		Harness.Run("key escape");   // closes the daily reward popup
		Assert.False(Program.Find("Canvas/DailyRewardPanel").activeSelf);
		// Two more presses still leave exactly one quit alert: the back key does not stack popups.
		Harness.Run("key escape");
		Harness.Run("key escape");
		Assert.Single(Program.Find("Canvas").GetComponentsInChildren<AlertPopup>());
		Assert.Contains("ARE YOU SURE?", Harness.Screen);
		// Button1 dismisses the alert without quitting; Button0, used below, confirms and requests
		// the quit.
		Harness.Run("click Canvas/AlertPopup(Clone)/ButtonsH/Button1");
		Assert.DoesNotContain("ARE YOU SURE?", Harness.Screen);
		Assert.False(PlayerLoop.QuitRequested);
		Harness.Run("key escape");
		Harness.Run("click Canvas/AlertPopup(Clone)/ButtonsH/Button0");
		Harness.Until(() => PlayerLoop.QuitRequested);
	}

	[Fact]
	public void RankPanelMarksTheOwnRankAndARankUpPaysItsDailyCoins()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("rank"));
		Harness.Run("click Canvas/BottomButtons/RanksButton");
		// The rank panel has one row per rank; a new player's own rank (row 0) is red and has no
		// lock text.
		var rows = Program.Find("Canvas/RankPanel/List").transform.Cast<Transform>().ToList();
		Assert.Equal(Ranks.ranks.Length, rows.Count);
		Assert.Equal(Color.red, rows[0].Find("Title").GetComponent<Text>().color);
		Assert.NotEqual(Color.red, rows[1].Find("Title").GetComponent<Text>().color);
		Assert.Equal("", rows[0].Find("LockText").GetComponent<Text>().text);
		Assert.Equal(Ranks.ranks[1].winsNeeded + " WINS NEEDED", rows[1].Find("LockText").GetComponent<Text>().text);
		Harness.Run("click Canvas/RankPanel/CloseButton");

		// A won online match counts the win (LudoGame's player_finished); the return to the menu ranks up.
		uint coins = PlayerInfo.myInfo.coins;
		// Wins are pushed past the second rank's threshold, then reloading the menu scene triggers
		// the rank-up and pays that rank's daily coins.
		PlayerInfo.myInfo.wins = Ranks.ranks[1].winsNeeded + 1;
		UnityEngine.SceneManagement.SceneManager.LoadScene("menu");
		Harness.Frames(10);
		Assert.Contains("YOU'RE NOW A AMATEUR!", Text("Canvas/RankUpPanel/TitleText"));
		Assert.Equal(coins + (uint)Ranks.ranks[1].dailyCoins, PlayerInfo.myInfo.coins);
		Assert.Equal("" + PlayerInfo.myInfo.coins, Text("Canvas/MyInfoContainer/CoinsText"));
	}

	[Fact]
	public void DailyRewardOnTheFirstLoginOfADayOnly()
	{
		string dir = Harness.Boot();
		Harness.Register(Harness.UniqueName("day"));
		// The first login pays a 100-coin daily reward and shows its panel.
		Assert.Equal("+100 COINS!", Text("Canvas/DailyRewardPanel/RewardDetails"));
		Assert.True(Program.Find("Canvas/DailyRewardPanel").activeSelf);

		Harness.Boot(dir);
		Harness.Until(() => PlayerInfo.myInfo != null);
		// A relaunch on the same day shows no reward.
		Assert.False(Program.Find("Canvas/DailyRewardPanel").activeSelf);
		uint coins = PlayerInfo.myInfo.coins;

		// NewDay advances the server's day, so the next relaunch pays 100 coins again.
		Harness.Server.NewDay();
		Harness.Boot(dir);
		Harness.Until(() => PlayerInfo.myInfo != null);
		Assert.True(Program.Find("Canvas/DailyRewardPanel").activeSelf);
		Assert.Equal(coins + 100, PlayerInfo.myInfo.coins);
		Assert.Equal("" + (coins + 100), Text("Canvas/MyInfoContainer/CoinsText"));
	}

	[Fact]
	public void LeaderboardListsTheGlobalBoardAndAtMost15OnTheBuddyBoard()
	{
		Harness.Boot();
		string other = Harness.UniqueName("lbo");
		Harness.Register(other);
		Harness.Boot();
		string me = Harness.UniqueName("lbm");
		Harness.Register(me);
		var names = OpenLeaderboard();
		// The list holds the global board, a BUDDY LEADERBOARD header, then the buddy board; the
		// header's index splits the two parts.
		int split = names.IndexOf("BUDDY LEADERBOARD");
		Assert.Contains(other, names.Take(split));
		Assert.Contains(me, names.Take(split));
		// With no buddies yet, the buddy board holds only the player.
		Assert.Equal(new[] { me }, names.Skip(split + 1));

		Harness.Run("click Canvas/LeaderboardPanel/CloseButton");
		// Twenty extra local buddies together with the player exceed the buddy board's cap of 15
		// rows; b19 being second pins the order the board uses.
		for (int i = 0; i < 20; i++)
			BuddiesUI.userBuddies.Add(new PlayerInfo(new JArray("b" + i, 0, 0, 0, 0, 100 - i, "")));
		names = OpenLeaderboard();
		var board = names.Skip(names.IndexOf("BUDDY LEADERBOARD") + 1).ToList();
		Assert.Equal(15, board.Count);
		Assert.Equal("b19", board[1]);
	}

	[Fact]
	public void AnotherPlayersPopupOffersAddThenAcceptAndNothingOnTheOwnRow()
	{
		string dirA = Harness.Boot();
		string a = Harness.UniqueName("popa");
		Harness.Register(a);
		Harness.Boot();
		string b = Harness.UniqueName("popb");
		Harness.Register(b);
		var names = OpenLeaderboard();
		// The player's own row shows no action button.
		ShowRow(names.IndexOf(b));
		Assert.False(Program.Find(Profile + "Buttons/Button").activeSelf);
		Harness.Run("click " + Profile + "CloseButton");
		Harness.Frames(10);
		ShowRow(names.IndexOf(a));
		Assert.Contains("\"ADD BUDDY!\"", Harness.Screen);
		Harness.Run("click " + Profile + "Buttons/Button");
		// Adding a buddy puts the other player into the sent list and turns the button into a
		// disabled SENT REQUEST.
		Harness.Until(() => Utils.listContainsUUID(BuddiesUI.sentList, a));
		Assert.Contains("\"SENT REQUEST\" (disabled)", Harness.Screen);

		// Relaunching as player a shows the pending request from b as ACCEPT BUDDY REQUEST, and
		// accepting it adds b to the buddies.
		Harness.Boot(dirA);
		Harness.Until(() => PlayerInfo.myInfo != null);
		names = OpenLeaderboard();
		ShowRow(names.IndexOf(b));
		Assert.Contains("\"ACCEPT BUDDY REQUEST\"", Harness.Screen);
		Harness.Run("click " + Profile + "Buttons/Button");
		Harness.Until(() => Utils.listContainsUUID(BuddiesUI.userBuddies, b));
	}

	// ---- the branches the jobs rest on ----

	[Fact]
	public void RefusedStoredLoginFallsBackToTheStoredProfileOrNone()
	{
		string dir = Harness.Boot();
		string name = Harness.UniqueName("stale");
		Harness.Register(name);
		// A wrong stored key makes the server refuse the login.
		Utils.prefs.set("playerKey", "not-the-key");
		Utils.prefs.flush();

		Harness.Boot(dir);
		Harness.Until(() => Harness.Shows("Your login is not valid"));
		Assert.Contains("CONNECTION FAILED!", Harness.Screen);
		// The refusal still falls back to the stored profile, so myInfo and the name label are
		// filled in.
		Assert.Equal(name, PlayerInfo.myInfo.uuid);
		Assert.StartsWith(name, Text("Canvas/MyInfoContainer/UsernameText"));

		// With the stored profile removed as well, there is nothing to fall back on: myInfo stays
		// null and the name label is empty.
		Utils.prefs.set("ma_info", null);
		Utils.prefs.flush();
		Harness.Boot(dir);
		Harness.Until(() => Harness.Shows("Your login is not valid"));
		Assert.Null(PlayerInfo.myInfo);
		Assert.Equal("", Text("Canvas/MyInfoContainer/UsernameText"));
	}

	[Fact]
	public void OnlinePanelAfterAnOfflineStartWaitsForTheInfoThenOpens()
	{
		string dir = Harness.Boot();
		Harness.Register(Harness.UniqueName("late"));
		Offline(() =>
		{
			Harness.Boot(dir, false);
			Harness.Until(() => Harness.Shows("CONNECTION FAILED!"));
			Harness.Run("call MainUI cancelConnect");
			// Still offline: the panel waits behind CONNECTION FAILED!, with no error alert.
			Harness.Run("click Canvas/BottomButtons/RanksButton");
			Harness.Until(() => Harness.Shows("CONNECTION FAILED!"));
			Assert.False(Program.Find("Canvas/RankPanel").activeSelf);
			Assert.DoesNotContain("AlertPopup", Harness.Screen);
			Harness.Run("call MainUI cancelConnect");
		});
		// Once the server address is restored, the same click connects, finishes the initial setup
		// and then opens the panel.
		Harness.Run("click Canvas/BottomButtons/RanksButton");
		Harness.Until(() => Program.Find("Canvas/RankPanel").activeSelf);
		Harness.Frames(10);
		Assert.False(Program.Find("Canvas/ConnectPanel").activeSelf);
		Assert.True(LBClient.universal.didInitialSetup);
		Assert.Equal(Ranks.ranks.Length, Program.Find("Canvas/RankPanel/List").transform.childCount);
	}

	[Fact]
	public void RankFollowsTheWinsThresholdsAndTheLastRankIsMaxedOut()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("calc"));
		Rank[] ranks = Ranks.ranks;
		// The third array entry is the win count: one win short of the second threshold keeps rank
		// 1, and reaching it gives rank 2.
		Assert.Equal(1, new PlayerInfo(new JArray("x", 0, ranks[1].winsNeeded - 1, 0, 0, 1, "")).rank.number);
		Assert.Equal(2, new PlayerInfo(new JArray("x", 0, ranks[1].winsNeeded, 0, 0, 1, "")).rank.number);
		var top = new PlayerInfo(new JArray("x", 0, ranks[ranks.Length - 1].winsNeeded + 1, 0, 0, 1, ""));
		Assert.Equal(ranks.Length, top.rank.number);
		// Past the last threshold, rankAfter returns the same rank, and the popup shows MAXED OUT!
		// instead of a count of wins left.
		Assert.Same(top.rank, Ranks.rankAfter(top.rank));
		PlayerInfoDisplay.displayInfo(top, PlayerInfoDisplayType.Regular);
		Harness.Frames(2);
		Assert.Equal("MAXED OUT!", Text(Profile + "WinsLeftText"));

		// No change of rank on a return to the menu: no rank-up panel, no coins.
		uint coins = PlayerInfo.myInfo.coins;
		// Wins below the second threshold keep rank 1, so reloading the menu scene shows no
		// rank-up and adds no coins.
		PlayerInfo.myInfo.wins = ranks[1].winsNeeded - 1;
		UnityEngine.SceneManagement.SceneManager.LoadScene("menu");
		Harness.Frames(10);
		Assert.False(Program.Find("Canvas/RankUpPanel").activeSelf);
		Assert.Equal(coins, PlayerInfo.myInfo.coins);
	}

	// ---- helpers ----

	static string Text(string path) => Program.Find(path).GetComponent<Text>().text;

	/// <summary>The leaderboard opened from the menu: each row's name, and the buddy board's header.</summary>
	static System.Collections.Generic.List<string> OpenLeaderboard()
	{
		// The Loading object hides when the data has arrived; two more frames let the rows be
		// built.
		Harness.Run("click Canvas/BottomButtons/LeaderboardButton");
		Harness.Until(() => !Program.Find("Canvas/LeaderboardPanel/Loading").activeSelf);
		Harness.Frames(2);
		// Player rows have a leaderboardList whose name text carries markup; splitting on angle
		// brackets and taking item 2 keeps the text after the first tag, e.g. "<b>ann</b>" gives
		// "", "b", "ann", "/b", "". Header rows are plain Text.
		return Program.Find("Canvas/LeaderboardPanel/List").transform.Cast<Transform>().Select(t =>
			t.GetComponent<leaderboardList>() != null ? t.GetComponent<leaderboardList>().Name.text.Split('<', '>')[2] : t.GetComponent<Text>().text).ToList();
	}

	static void ShowRow(int index)
	{
		// Invokes the row's InfoButton handler directly, then waits a few frames for the
		// player-info popup.
		Program.Find("Canvas/LeaderboardPanel/List").transform.GetChild(index).Find("InfoButton").GetComponent<Button>().onClick.Invoke();
		Harness.Frames(5);
	}

	/// <summary>Runs with LUDO_SERVER pointing at a closed port, as with the server stopped.</summary>
	static void Offline(Action body)
	{
		// The current value is kept so that finally can restore it; restoring a null value removes
		// the variable again.
		string server = Environment.GetEnvironmentVariable("LUDO_SERVER");
		// Binding to port 0 gets a free port from the OS; stopping the listener leaves that port
		// closed, so connections to it are refused.
		var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		probe.Start();
		int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Environment.SetEnvironmentVariable("LUDO_SERVER", "localhost:" + port);
		try { body(); }
		finally { Environment.SetEnvironmentVariable("LUDO_SERVER", server); }
	}
}
