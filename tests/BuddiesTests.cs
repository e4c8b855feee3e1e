using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Jobs 16 (buddies) and 23 (challenges) through the menu and game scenes as host/ builds them, against the
// in-process server; the other player is a second LBClient the test drives.
public class BuddiesTests
{
	[Fact]
	public void BuddiesJob()
	{
		string dir = Harness.Boot();
		string s = Guid.NewGuid().ToString("N").Substring(0, 8), me = "Ann" + s, bob = "Bob" + s;
		FB.TestUserId = "fa" + s;
		FB.TestFriends = new List<(string id, string name)> { ("fb" + s, "Bob Social"), ("fx" + s, "Never Played") };
		var other = new Other(bob, "fbtoken:fb" + s);
		Harness.Register(me);
		Harness.Run("click Canvas/BottomButtons/BuddiesButton");

		// A request from the other player: pending with ACCEPT and REJECT after a refresh, counted by the badge.
		other.Send("send_buddy_request", new JObject { ["uuid"] = me }, "buddies");
		Harness.Run("call BuddiesUI RefreshBuddyList");
		Assert.Contains("CounterObj/Text \"1\"", Harness.Screen);
		Assert.Contains("PendingList/BuddyUI(Clone)/RejectButton", Harness.Screen);
		Click("PendingList/BuddyUI(Clone)/AcceptButton \"ACCEPT\"");
		Harness.Until(() => Harness.Shows("BuddiesList/BuddyUI(Clone)/InfoButton"));
		Assert.Contains("\"9 BUDDY SLOTS LEFT\"", Harness.Screen);
		Assert.Equal(me, (string)other.Send("buddies", null, "buddies")["list"][0][0]);

		// REMOVE BUDDY from the buddy's popup, with YES: gone on both sides.
		Click("BuddiesList/BuddyUI(Clone)/InfoButton");
		Click("\"REMOVE BUDDY\"");
		Assert.Contains("ARE YOU SURE YOU WANT TO REMOVE " + bob, Harness.Screen);
		Click("\"YES\"");
		Harness.Until(() => Harness.Shows("\"10 BUDDY SLOTS LEFT\"") && !Harness.Shows("BuddiesList/BuddyUI"));
		Assert.Empty(other.Send("buddies", null, "buddies")["list"]);
		Harness.Run("click Canvas/PlayerInfoDisplay(Clone)/CloseButton");

		// Another request, rejected: dropped here and on the server.
		other.Send("send_buddy_request", new JObject { ["uuid"] = me }, "buddies");
		Harness.Run("call BuddiesUI RefreshBuddyList");
		Click("PendingList/BuddyUI(Clone)/RejectButton");
		Harness.Until(() => !Harness.Shows("PendingList/BuddyUI") && !Harness.Shows("CounterObj"));
		Assert.Empty(other.Send("buddies", null, "buddies")["sent"]);

		// Social friends: connecting to Facebook lists them under FACEBOOK FRIENDS; INVITE goes through the stand-in.
		Harness.Run("click Canvas/MyInfoContainer/ProfileButton");
		Click("\"CONNECT TO FACEBOOK\"");
		Harness.Until(() => Harness.Shows("FACEBOOK FRIENDS") && Harness.Shows("INVITE NOW!"));
		Assert.Contains("SUCCESS!", Harness.Screen);
		Assert.Contains("<size=41>" + bob + "</size>", Harness.Screen);
		Assert.Contains("BuddiesList/BuddyUI(Clone)/AcceptButton \"ADD\"", Harness.Screen);
		Click("\"INVITE\"");
		Assert.Single(FB.TestSentRequests);

		// Search: 4 to 15 characters, never the player itself; ADD sends a request and the row says SENT.
		foreach (var bad in new[] { "abc", "abcdefghijklmnop" }) {
			Harness.Run("type Canvas/BuddiesPanel/Tabs/AddPanel/SearchName " + bad);
			Harness.Run("call BuddiesUI CheckNameEntered");
			Assert.Contains("PLEASE ENTER AT LEAST 4 CHARACTERS!", Harness.Screen);
			Click("\"OK\"");
		}
		Harness.Run("type Canvas/BuddiesPanel/Tabs/AddPanel/SearchName " + s);
		Harness.Run("call BuddiesUI CheckNameEntered");
		Harness.Until(() => Harness.Shows("SearchList/BuddyUI(Clone)/AcceptButton \"ADD\""));
		Assert.DoesNotContain("SearchList/BuddyUI(Clone)#2", Harness.Screen);
		Assert.DoesNotContain(">" + me + "<", Harness.Screen);
		Click("SearchList/BuddyUI(Clone)/AcceptButton");
		Harness.Until(() => Harness.Shows("AcceptButton \"SENT\" (disabled)"));
		Assert.Equal(me, (string)other.Send("buddies", null, "buddies")["pending"][0][0]);

		// Buying slots offers the two buddy products; billing is unpaid, so the slots stay.
		Harness.Run("click Canvas/BuddiesPanel/Tabs/ShowPanel/BuySlotsButton");
		Assert.Contains("BUY BUDDY SLOTS", Harness.Screen);
		Assert.Contains("buddies.25", Harness.Screen);
		Click("buddies.10");
		Assert.Equal(10, BuddiesUI.maxBuddies);
		Assert.Contains("\"10 BUDDY SLOTS LEFT\"", Harness.Screen);

		// A reply that lists a social id the last friend load did not return still builds every row.
		UnityEngine.Object.FindObjectOfType<BuddiesUI>().readData(LBClientResult.OK, new JObject { ["list"] = new JArray(), ["sent"] = new JArray(),
			["pending"] = new JArray { new JArray(bob, 1000, 0, 0, 0, 9, "ppIndex1") }, ["max_buddies"] = 10, ["playing_fb"] = new JArray(), ["non_playing_fb"] = new JArray("fz" + s) });
		Harness.Frames(2);
		Assert.Contains("PendingList/BuddyUI(Clone)/AcceptButton", Harness.Screen);
		Assert.Contains("CounterObj/Text \"1\"", Harness.Screen);
		Harness.NoExceptions();

		// The next start keeps the Facebook login and reaches the menu.
		Harness.Boot(dir);
		Harness.Until(() => PlayerInfo.myInfo != null);
		Harness.Frames(5);
		Assert.False(Program.Find("Canvas/ConnectPanel").activeSelf);
		Harness.Run("click Canvas/MyInfoContainer/ProfileButton");
		Assert.DoesNotContain("CONNECT TO FACEBOOK", Harness.Screen);
		Harness.NoExceptions();
		other.client.close();
	}

	[Fact]
	public void ChallengeJob()
	{
		Harness.Boot();
		string s = Guid.NewGuid().ToString("N").Substring(0, 8), me = "Ann" + s, bob = "Bob" + s;
		var other = new Other(bob);
		Harness.Register(me);
		LBClient.universal.sendData("send_buddy_request", new Dictionary<string, object> { ["uuid"] = bob });
		Harness.Frames(1);
		other.Send("accept_buddy_request", new JObject { ["uuid"] = me }, "buddies");
		uint coins = PlayerInfo.myInfo.coins;

		// The buddy's popup: CHALLENGE!, then PLAY sends a challenge room to that buddy.
		Harness.Run("click Canvas/BottomButtons/BuddiesButton");
		Harness.Until(() => Harness.Shows("BuddiesList/BuddyUI(Clone)/InfoButton"));
		Click("BuddiesList/BuddyUI(Clone)/InfoButton");
		Click("\"CHALLENGE!\"");
		Click("ChallengeMultiplayer(Clone)/PlayButton");
		// (The other client's challenge push also pops a ChallengePopupUI here: both clients share one process.)
		Harness.Until(() => Harness.Shows("WAITING FOR YOUR OPPONENT...") && other.Has("challenge"));
		Assert.Equal(OnlineMatchType.Challenge, Game().matchType);
		JObject push = other.Take("challenge");
		Assert.Equal(me, (string)push["from"]);
		Assert.Equal(200, (int)push["entry"]);

		// Rejected: the challenger is told and goes back to the menu.
		other.client.sendData("challenge_reject", new Dictionary<string, object> { ["roomUUID"] = (string)push["roomUUID"] });
		Harness.Until(() => Harness.Shows("SORRY!"));
		Assert.Contains(bob + " cannot take challenges right now!", Harness.Screen);
		Click("\"OK\"");
		Harness.Until(() => Harness.Screen.StartsWith("scene: menu"));

		// Challenged by the other player: the popup, ACCEPT, PLAY, and a two-player match at twice the entry.
		string room = (string)other.Send("challenge", new JObject { ["bettier"] = 0, ["challengedUUID"] = me }, "room")["roomUUID"];
		Harness.Until(() => Harness.Shows(bob.ToUpper() + " HAS CHALLENGED YOU!"));
		Assert.Contains("\"ENTRY - 200~\"", Harness.Screen);
		Click("ChallengePopup(Clone)/Accept");
		Click("ChallengeMultiplayer(Clone)/PlayButton");
		Harness.Until(() => Game() != null && Game().matchStarted);
		Harness.Frames(10);
		Assert.Equal(2, Game().teams.Length);
		Assert.Equal(coins - 200, PlayerInfo.myInfo.coins);

		// The other player leaves: the win pays the doubled prize, and the game-over panel offers double or nothing.
		other.client.sendData(room, new Dictionary<string, object> { ["room_function"] = "quit" });
		Harness.Until(() => Harness.Shows("YOU WON!") && PlayerInfo.myInfo.coins == coins - 200 + 380);
		Assert.Contains("ChallengePanel/EntryText \"ENTRY: 200~\"", Harness.Screen);
		other.Take("challenge");
		Click("\"CHALLENGE " + bob.ToUpper() + " NOW FOR DOUBLE OR NOTHING!\"");
		Harness.Until(() => other.Has("challenge") && Harness.Shows("WAITING FOR YOUR OPPONENT..."));
		Assert.Equal(me, (string)other.Take("challenge")["from"]);
		Assert.Equal(OnlineMatchType.Challenge, Game().matchType);
		Harness.NoExceptions();
		other.client.close();
	}

	[Fact]
	public void ListRules()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("rules"));
		var ui = UnityEngine.Object.FindObjectOfType<BuddiesUI>();
		PlayerInfo x = Info("xbuddy"), y = Info("ypending"), z = Info("zsent"), w = Info("wfree");
		BuddiesUI.userBuddies.Add(x);
		BuddiesUI.pendingBuddies.AddRange(new[] { x, y });
		BuddiesUI.sentList.AddRange(new[] { x, y, z, z });

		// A search row takes the first list holding the player: buddy, then pending, then sent; the player itself never shows.
		ui.SetNames(new JObject { ["players"] = new JArray(Rec("xbuddy"), Rec("ypending"), Rec("zsent"), Rec("wfree"), Rec(PlayerInfo.myInfo.uuid)) });
		Harness.Frames(2);
		Assert.Equal(new[] { BuddySlotType.Buddy, BuddySlotType.Pending, BuddySlotType.SentRequest, BuddySlotType.Addable },
			ui.searchingParent.GetComponentsInChildren<BuddyUI>(true).Select(r => r.slotType));

		// Removal: every entry of that player leaves the list it is taken from, and only that list.
		Assert.True(Utils.removeUUIDFromList(BuddiesUI.sentList, "zsent"));
		Assert.Equal(new[] { "xbuddy", "ypending" }, BuddiesUI.sentList.Select(i => i.uuid));
		BuddiesUI.AcceptBuddyRequest(y);
		Assert.Equal(new[] { "xbuddy" }, BuddiesUI.pendingBuddies.Select(i => i.uuid));
		Assert.Equal(new[] { "xbuddy", "ypending" }, BuddiesUI.userBuddies.Select(i => i.uuid));
		BuddiesUI.RejectBuddyRequest("xbuddy");
		Assert.Empty(BuddiesUI.pendingBuddies);
		BuddiesUI.RemoveBuddy("xbuddy");
		Assert.Equal(new[] { "ypending" }, BuddiesUI.userBuddies.Select(i => i.uuid));

		// Slots left, singular at one; with none left, ACCEPT and ADD offer the slot products instead of a request.
		BuddiesUI.maxBuddies = 2;
		BuddiesUI.pendingBuddies.Add(z);
		ui.setBuddiesUI();
		Assert.Equal("1 BUDDY SLOT LEFT", ui.buddiesSlotsText.text);
		BuddiesUI.maxBuddies = 1;
		ui.UpdateBuddiesSlots();
		Assert.Equal("0 BUDDY SLOTS LEFT", ui.buddiesSlotsText.text);
		ui.SetNames(new JObject { ["players"] = new JArray((object)Rec("wfree")) });
		Harness.Frames(2);
		ui.pendingParent.GetComponentsInChildren<BuddyUI>(true).Single(r => r.slotType == BuddySlotType.Pending).AcceptBuddy();
		var add = ui.searchingParent.GetComponentsInChildren<BuddyUI>(true).Single();
		add.AcceptBuddy();
		Assert.Equal(2, Harness.Screen.Split("Title \"BUDDY SLOTS FULL!\"").Length - 1);
		Assert.Contains("buddies.25", Harness.Screen);
		Assert.Equal(new[] { "zsent" }, BuddiesUI.pendingBuddies.Select(i => i.uuid));
		Assert.DoesNotContain(BuddiesUI.sentList, i => i.uuid == "wfree");
		Assert.Equal("ADD", add.acceptButton.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text);

		// At the ceiling no more slots are offered for sale.
		BuddiesUI.maxBuddies = BuddiesUI.MAX_TOTAL_BUDDIES;
		int alerts = Harness.Screen.Split("AlertPopup(Clone)").Length;
		ui.BuyBuddySlots();
		Assert.Equal(alerts, Harness.Screen.Split("AlertPopup(Clone)").Length);
		Harness.NoExceptions();
	}

	// ---- helpers ----

	static LudoGame Game() => UnityEngine.Object.FindObjectOfType<LudoBoard>()?.gameLogic;

	static JArray Rec(string uuid) => new JArray(uuid, 1000, 0, 0, 0, 1, "");

	static PlayerInfo Info(string uuid) => new PlayerInfo(Rec(uuid));

	/// <summary>Clicks the first shown button whose screen line holds the text.</summary>
	static void Click(string contains)
	{
		string screen = Harness.Screen;
		string line = screen.Split('\n').FirstOrDefault(l => l.StartsWith("button ") && l.Contains(contains));
		Assert.True(line != null, "no button " + contains + "\n" + screen);
		Harness.Run("click " + line.Substring(7, line.IndexOf(" \"") - 7));
	}

	/// <summary>The other player: a second LBClient in this process, registered through registerPlayer.</summary>
	class Other
	{
		public readonly LBClient client = new LBClient();
		readonly Dictionary<string, JObject> got = new Dictionary<string, JObject>();

		public Other(string name, string fbToken = "")
		{
			foreach (var f in new[] { "register", "buddies", "room", "challenge" }) {
				string fn = f;
				client.mapResponseFor(fn, (result, ps) => { if (result == LBClientResult.OK) got[fn] = ps; });
			}
			client.registerPlayer(name, Utils.generateRandomKey(), fbToken, "");
			Harness.Until(() => Has("register"), 10, "other registered");
		}

		public bool Has(string fn) => got.ContainsKey(fn);

		public JObject Take(string fn)
		{
			got.Remove(fn, out var ps);
			return ps;
		}

		/// <summary>Sends and waits for the reply under that name.</summary>
		public JObject Send(string fn, JObject ps, string reply)
		{
			got.Remove(reply);
			client.sendData(fn, ps == null ? null : ps.ToObject<Dictionary<string, object>>());
			Harness.Until(() => Has(reply), 10, "reply " + reply + " to " + fn);
			return got[reply];
		}
	}
}
