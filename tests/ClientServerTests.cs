using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

// LBClient and the server stand-in: accounts, the info reply, failures reaching the waiting handler, a random match.
public class ClientServerTests
{
	[Fact]
	public void RegisterThenInfoFillsThePlayerRanksTiersAndTheRest()
	{
		Harness.Boot();
		LBClient.hnPowerupCost = 0;
		MiscPlayerData.maxSpins = 0;
		string name = Harness.UniqueName("reg");
		Harness.Register(name);

		Assert.Equal(name, PlayerInfo.myInfo.uuid);
		Assert.Equal(5, Ranks.ranks.Length);
		Assert.Equal("BEGINNER", PlayerInfo.myInfo.rank.name());
		Assert.Equal(100u, BetTierData.dataFor(0).entryCoins());
		Assert.Equal(190u, BetTierData.dataFor(0).coinsFor(2, 1));
		Assert.True(LBClient.universal.didInitialSetup);
		Assert.Equal(3, MiscPlayerData.maxSpins);
		Assert.Equal(50, LBClient.hnPowerupCost);
		LBClient.hnPowerupCost = 0;
		LBClient.universal.loadPowerupCosts();
		Assert.Equal(50, LBClient.hnPowerupCost);
		// The first login of the day: the daily reward shows and is added to the coins.
		Assert.True(Harness.Shows("+100 COINS!"), Harness.Screen);
		Assert.Equal(1100u, PlayerInfo.myInfo.coins);
		Harness.NoExceptions();
	}

	[Fact]
	public void FailuresReachTheWaitingHandler()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("fail"));
		string address = Environment.GetEnvironmentVariable("LUDO_SERVER");
		var silent = new TcpListener(IPAddress.Loopback, 0);
		try {
			// The server gone (a closed port): the leaderboard named ConnectFailed as its own, so it shows the
			// text and no alert.
			var closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			Environment.SetEnvironmentVariable("LUDO_SERVER", "localhost:" + ((IPEndPoint)closed.LocalEndpoint).Port);
			closed.Stop();
			LBClient.universal.close();
			Harness.Run("click Canvas/BottomButtons/LeaderboardButton");
			Harness.Until(() => Harness.Shows("Please try again"));
			Assert.True(Harness.Shows("Could not connect to the server."), Harness.Screen);
			Assert.False(Harness.Shows("AlertPopup"), Harness.Screen);

			// A server that never answers: the buddies refresh gets TimeoutError, with the default alert.
			silent.Start();
			Environment.SetEnvironmentVariable("LUDO_SERVER", "localhost:" + ((IPEndPoint)silent.LocalEndpoint).Port);
			LBClient.timeoutSeconds = 0.5f;
			var results = new List<LBClientResult>();
			LBClient.universal.mapResponseFor("buddies", (r, p) => results.Add(r));
			Harness.Run("call BuddiesUI RefreshBuddyList");
			Harness.Until(() => results.Count > 0, 1);
			Harness.Frames(3);
			Assert.Equal(new[] { LBClientResult.TimeoutError }, results);
			Assert.True(Harness.Shows("The server took too long to answer."), Harness.Screen);
		}
		finally {
			LBClient.timeoutSeconds = 10f;
			LBClient.universal.close();
			silent.Stop();
			Environment.SetEnvironmentVariable("LUDO_SERVER", address);
		}
	}

	[Fact]
	public void AReconnectSendsTheAuthAgain()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("auth"));
		int infos = 0;
		LBClient.universal.mapResponseFor("info_request", (r, p) => infos++);
		var results = new List<LBClientResult>();
		LBClient.universal.mapResponseFor("buddies", (r, p) => results.Add(r));
		LBClient.universal.close();
		Assert.False(LBClient.universal.isConnected);

		LBClient.universal.setCustomErrorHandles();
		LBClient.universal.requestBuddies();
		Harness.Until(() => results.Count > 0);
		Harness.Frames(5);
		// Without the auth the server would answer BadAuth; the auth's own info reply reaches nobody.
		Assert.Equal(new[] { LBClientResult.OK }, results);
		Assert.Equal(0, infos);
		Assert.False(Harness.Shows("AlertPopup"), Harness.Screen);
	}

	[Fact]
	public void AReturningStartSendsTheOfflineWinsBeforeTheInfo()
	{
		string dir = Harness.Boot();
		Harness.Register(Harness.UniqueName("usage"));
		uint coins = PlayerInfo.myInfo.coins;
		Utils.prefs.set("cg_games_won", 2);
		Utils.prefs.flush();

		Harness.Boot(dir);
		Harness.Until(() => LBClient.universal.didInitialSetup);
		Harness.Frames(5);
		// The usage goes ahead of the info request's auth on the new connection, and the info counts it.
		Assert.Equal(coins + 500, PlayerInfo.myInfo.coins);
		Assert.Equal(0, Utils.prefs.get<int>("cg_games_won", -1));
		Assert.False(Harness.Shows("AlertPopup"), Harness.Screen);
	}

	[Fact]
	public void TwoClientsPlayOneRandomMatch()
	{
		Harness.Boot();
		string a = Harness.UniqueName("ma"), b = Harness.UniqueName("mb");
		var clientB = new LBClient();
		var atB = Collect(clientB);
		bool registeredB = false;
		clientB.mapResponseFor("register", (r, p) => registeredB = r == LBClientResult.OK);
		clientB.registerPlayer(b, "key-of-b", null, "");
		Harness.Until(() => registeredB);
		Harness.Register(a);
		var clientA = LBClient.universal;
		var atA = Collect(clientA);
		try {
			var match = new Dictionary<string, object> { ["players"] = 2, ["bettier"] = 3 };
			clientB.sendData("make_match", match);
			Harness.Until(() => atB.Count > 0);
			clientA.sendData("make_match", match);
			Harness.Until(() => atA.Any(m => Fn(m) == "start_match") && atB.Any(m => Fn(m) == "start_match"));

			Assert.Equal("room_started", Fn(atB[0]));
			Assert.Empty(atB[0]["players"]);
			string room = (string)atB[0]["roomUUID"];
			Assert.Equal("room_started", Fn(atA[0]));
			Assert.Equal(room, (string)atA[0]["roomUUID"]);
			Assert.Equal(b, (string)atA[0]["players"][0][0]);
			Assert.Equal(a, (string)atB.Single(m => Fn(m) == "new_player")["player"][0]);
			foreach (var at in new[] { atA, atB }) {
				var game = at.Single(m => Fn(m) == "start_match")["game"];
				Assert.Equal(room, (string)game["roomUUID"]);
				Assert.Equal(0, (int)game["players"][b]);
				Assert.Equal(2, (int)game["players"][a]);
			}

			// Seat 0 (b) rolls a 6 and takes a pawn out, then rolls a 4 and moves it on.
			atA.Clear();
			foreach (int n in new[] { 6, 4 }) {
				clientB.sendData(room, new Dictionary<string, object> { ["room_function"] = "rolled_die", ["number"] = n });
				clientB.sendData(room, new Dictionary<string, object> { ["room_function"] = "move_pawn", ["index"] = 0, ["steps"] = n });
			}
			Harness.Until(() => atA.Count(m => Fn(m) == "move_pawn") == 2);
			var rolls = atA.Where(m => Fn(m) == "rolled_die").ToList();
			var moves = atA.Where(m => Fn(m) == "move_pawn").ToList();
			Assert.Equal(new[] { 6, 4 }, rolls.Select(m => (int)m["number"]));
			Assert.All(rolls.Concat(moves), m => Assert.Equal(b, (string)m["uuid"]));
			Assert.Equal(new[] { 0, 4 }, moves.Select(m => (int)m["total_steps"]));
		}
		finally {
			clientB.close();
		}
	}

	/// <summary>Every OK "room" message a client gets, in order (a failure fails the test).</summary>
	static List<JObject> Collect(LBClient client)
	{
		var list = new List<JObject>();
		client.mapResponseFor("room", (r, p) => list.Add(r == LBClientResult.OK ? p : new JObject { ["room_function"] = "failed " + r }));
		return list;
	}

	static string Fn(JObject message) => (string)message["room_function"];
}
