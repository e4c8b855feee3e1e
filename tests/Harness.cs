using System;
using System.IO;
using System.Linq;
using System.Threading;
using Facebook.Unity;
using LudoServerStub;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The tests share one engine, one set of game statics and one server stand-in: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as host/ does, in-process, against the server stand-in on a free loopback port.</summary>
public static class Harness
{
	static LudoServer server;
	static bool registered;

	public static LudoServer Server {
		get {
			if (server == null) {
				server = new LudoServer(0);
				server.StartDelay = 0;
				server.Start();
				Environment.SetEnvironmentVariable("LUDO_SERVER", "localhost:" + server.Port);
			}
			return server;
		}
	}

	/// <summary>The data folder (a new one unless given), its prefs not loaded yet.</summary>
	static string DataFolder(string dir) {
		dir ??= Path.Combine(Path.GetTempPath(), "ludo-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		PlayerLoop.DataPath = dir;
		Utils.prefs = null;
		return dir;
	}

	/// <summary>A new data folder with empty prefs.</summary>
	public static void FreshPrefs() {
		DataFolder(null);
		Utils.initializeEncPrefs();
	}

	/// <summary>A first (or, with the same dir, a returning) start: the menu scene with fresh game statics.</summary>
	public static string Boot(string dir = null, bool withServer = true) {
		if (withServer) _ = Server;
		LBClient.universal.close();
		PlayerLoop.Reset();
		LBClient.universal = new LBClient();
		PlayerInfo.myInfo = null;
		LudoGame.currentGame = null;
		Ranks.ranks = null;
		BetTierData.data.Clear();
		BuddiesUI.userBuddies.Clear(); BuddiesUI.pendingBuddies.Clear(); BuddiesUI.sentList.Clear(); BuddiesUI.searchList.Clear();
		BuddiesUI.fbFriendList.Clear(); BuddiesUI.fbPlayingBuddies.Clear(); BuddiesUI.nonPlayFBBuddies.Clear();
		MainUI.popupActive = false;
		RateUs.winCounter = 0;
		FB.TestReset();
		StandardPurchasingModule.TestPurchasesSucceed = false;
		dir = DataFolder(dir);
		if (!registered) { Scenes.RegisterAll(); registered = true; }
		Program.fast = true;
		PlayerLoop.LoadFirstScene("menu");
		Frames(10);
		return dir;
	}

	/// <summary>One host command (call, click, type, tap, key, wait), then the frames the host runs after it.</summary>
	public static void Run(string command) {
		Assert.True(Program.Run(command), command);
		Frames(5);
	}

	public static string Screen => Program.ScreenText();

	public static bool Shows(string text) => Screen.Contains(text);

	public static void Frames(int count) => Program.Frames(count);

	/// <summary>Steps frames until the condition holds, or fails once the given seconds have passed in game time and on the clock (the server's timers run on the clock).</summary>
	public static void Until(Func<bool> condition, float seconds = 10, string what = null) {
		var deadline = DateTime.UtcNow.AddSeconds(seconds);
		for (int i = 0; i < seconds * 30 || DateTime.UtcNow < deadline; i++) {
			if (condition()) return;
			Frames(1);
			Thread.Sleep(1);
		}
		Assert.True(condition(), what ?? "condition not reached\n" + Screen);
	}

	/// <summary>The first-start registration as a guest, through the login panel.</summary>
	public static void Register(string name) {
		Run("call LoginUI registerAsGuest");
		Assert.Contains("AvatarToggle", Screen);
		var avatar = Screen.Split('\n').First(l => l.StartsWith("toggle ") && l.Contains("AvatarToggle")).Split(' ')[1];
		Run("click " + avatar);
		Run("call LoginUI setUsername " + name);
		Run("call LoginUI continueButtonPressed");
		Until(() => PlayerInfo.myInfo != null && PlayerInfo.myInfo.uuid == name, 10, "registered " + name);
		Frames(10);
	}

	public static string UniqueName(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 15 - prefix.Length);

	public static void NoExceptions() => Assert.True(PlayerLoop.Exceptions.Count == 0, string.Join("\n", PlayerLoop.Exceptions));
}
