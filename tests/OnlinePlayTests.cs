using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Online play (jobs 21, 22, 24-28): one player through the scenes, the other a second LBClient on the
// in-process server stand-in; the game scene's LudoGame.readData, LudoBoard and GameUI as they are joined.
public class OnlinePlayTests
{
	[Fact]
	public void RandomMatchStartsTakesTheEntryPlaysOnBothBoardsAndPaysTheTier()
	{
		var b = Opponent("rmb");
		string a = Harness.UniqueName("rma");
		Harness.Register(a);
		Harness.Run("call MainUI openOnlinePanel Canvas/OnlineMultiplayer");
		Harness.Run("call OnlineMultiplayerUI setPlayerCount 2");
		Harness.Run("call OnlineMultiplayerUI nextBetTier");
		Assert.Contains("\"WIN: 475~\"", Harness.Screen);
		Assert.Contains("\"ENTRY: 250~\"", Harness.Screen);
		uint coins = PlayerInfo.myInfo.coins;
		Harness.Run("call OnlineMultiplayerUI play");
		Harness.Until(() => Harness.Shows("WAITING FOR PLAYERS..."));
		b.Send("make_match", new Dictionary<string, object> { ["players"] = 2, ["bettier"] = 1 });
		Harness.Until(() => Board() != null && Board().gameLogic.matchStarted && Board().teamList.Count == 2);
		Assert.Equal(coins - 250, PlayerInfo.myInfo.coins);
		Assert.Contains("Win and get 475~!", Harness.Screen);

		// Our 6 brings a pawn out; the other's 6 and move show on our board too.
		Harness.Run("call LudoBoard tryRoll 6");
		Harness.Until(() => Board().isWaitingForTeamForMove());
		Harness.Run("tap -5 -2");
		Harness.Until(() => Board().teamMap[0].players[0].path.totalSteps == 0 && b.Got("set_current"));
		Harness.Run("call LudoBoard tryRoll 2");
		Harness.Until(() => b.Last("set_current")?.Value<string>("uuid") == b.name);
		b.Room("rolled_die", new Dictionary<string, object> { ["number"] = 6 });
		b.Room("move_pawn", new Dictionary<string, object> { ["index"] = 3, ["steps"] = 6 });
		Harness.Until(() => Board().teamMap[2].players[3].path.totalSteps == 0);
		Assert.Equal(2, Board().teamMap[0].players[0].path.totalSteps);

		// The other leaves: [QUIT] on our board, and we finish first with the tier's prize.
		uint wins = (uint)PlayerInfo.myInfo.wins;
		coins = PlayerInfo.myInfo.coins;
		b.Room("quit", new Dictionary<string, object>());
		Harness.Until(() => Board().teamMap[0].status == TeamStatus.Finished && PlayerInfo.myInfo.coins == coins + 475);
		Assert.Contains("[QUIT]", Harness.Screen);
		Assert.Equal(wins + 1, (uint)PlayerInfo.myInfo.wins);
		Harness.NoExceptions();
	}

	[Fact]
	public void TooFewCoinsAndAFailedRoomLeaveTheMenuReadyToPlayAgain()
	{
		Opponent("tfb");
		Harness.Register(Harness.UniqueName("tfa"));
		Harness.Run("call MainUI openOnlinePanel Canvas/OnlineMultiplayer");
		PlayerInfo.myInfo.coins = 50;
		Harness.Run("call OnlineMultiplayerUI play");
		Assert.True(Harness.Shows("TOO FEW COINS!"), Harness.Screen);
		Assert.Null(LudoGame.currentGame);

		// The server cannot be reached: the room fails to start and the current game is cleared.
		PlayerInfo.myInfo.coins = 1000;
		string server = System.Environment.GetEnvironmentVariable("LUDO_SERVER");
		LBClient.universal.close();
		System.Environment.SetEnvironmentVariable("LUDO_SERVER", "localhost:1");
		Harness.Run("call OnlineMultiplayerUI play");
		System.Environment.SetEnvironmentVariable("LUDO_SERVER", server);
		Harness.Until(() => LudoGame.currentGame == null);
		Assert.StartsWith("scene: menu", Harness.Screen);
		Harness.Run("call OnlineMultiplayerUI play");
		Harness.Until(() => Harness.Shows("WAITING FOR PLAYERS..."));
		Harness.NoExceptions();
	}

	// ---- helpers ----

	static LudoBoard Board() => Object.FindObjectOfType<LudoBoard>();

	/// <summary>Boots the menu and registers the other player, a second LBClient driven by the test.</summary>
	static Other Opponent(string prefix)
	{
		Harness.Boot();
		var o = new Other { name = Harness.UniqueName(prefix) };
		o.client.mapResponseFor("room", (r, p) => o.room.Enqueue(p));
		o.client.mapResponseFor("challenge", (r, p) => o.room.Enqueue(p));
		o.client.registerPlayer(o.name, "key" + o.name, null, "");
		Harness.Until(() => PlayerInfo.myInfo != null && PlayerInfo.myInfo.uuid == o.name);
		PlayerInfo.myInfo = null;
		return o;
	}

	class Other
	{
		public string name;
		public LBClient client = new LBClient();
		public ConcurrentQueue<JObject> room = new ConcurrentQueue<JObject>();

		public void Send(string fn, Dictionary<string, object> ps) => client.sendData(fn, ps);

		public void Room(string fn, Dictionary<string, object> ps)
		{
			ps["room_function"] = fn;
			client.sendData(Last("room_started").Value<string>("roomUUID"), ps);
			Harness.Frames(5);
		}

		public JObject Last(string fn) => room.LastOrDefault(p => p.Value<string>("room_function") == fn);

		public bool Got(string fn) => Last(fn) != null;
	}
}
