/*
 * Plays online matches with two clients. The player under test moves through the menu and game
 * scenes by Harness commands, while an Other holds a second LBClient, registered under its own
 * name, that sends requests and room messages and queues every room message it gets. Opponent must
 * run first: it boots the program and registers the other before the player under test registers.
 * Some tests skip the network and feed server messages straight into LudoGame.readData through
 * Read. The assertions check both sides: this board and these coins, and the messages the other
 * received.
 */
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
		// One tier up, two players pay 250 and the winner gets 475.
		Harness.Run("call OnlineMultiplayerUI nextBetTier");
		Assert.Contains("\"WIN: 475~\"", Harness.Screen);
		Assert.Contains("\"ENTRY: 250~\"", Harness.Screen);
		uint coins = PlayerInfo.myInfo.coins;
		Harness.Run("call OnlineMultiplayerUI play");
		Harness.Until(() => Harness.Shows("WAITING FOR PLAYERS..."));
		// The other asks for the same match size and tier, which starts the match with both
		// players.
		b.Send("make_match", new Dictionary<string, object> { ["players"] = 2, ["bettier"] = 1 });
		Harness.Until(() => Board() != null && Board().gameLogic.matchStarted && Board().teamList.Count == 2);
		Assert.Equal(coins - 250, PlayerInfo.myInfo.coins);
		Assert.Contains("Win and get 475~!", Harness.Screen);

		// Our 6 brings a pawn out; the other's 6 and move show on our board too.
		Harness.Run("call LudoBoard tryRoll 6");
		Harness.Until(() => Board().isWaitingForTeamForMove());
		// The world point of our first yard pawn; the wait checks that pawn reaches step 0 and
		// that the other was told whose turn it is.
		Harness.Run("tap -5 -2");
		Harness.Until(() => Board().teamMap[0].players[0].path.totalSteps == 0 && b.Got("set_current"));
		// A 2 moves the only pawn out by itself and hands the turn to the other.
		Harness.Run("call LudoBoard tryRoll 2");
		Harness.Until(() => b.Last("set_current")?.Value<string>("uuid") == b.name);
		b.Room("rolled_die", new Dictionary<string, object> { ["number"] = 6 });
		// The other's pawn 3 comes out on our board at seat 2.
		b.Room("move_pawn", new Dictionary<string, object> { ["index"] = 3, ["steps"] = 6 });
		Harness.Until(() => Board().teamMap[2].players[3].path.totalSteps == 0);
		Assert.Equal(2, Board().teamMap[0].players[0].path.totalSteps);

		// The other leaves: [QUIT] on our board, and we finish first with the tier's prize.
		uint wins = (uint)PlayerInfo.myInfo.wins;
		// The tier's prize and one more win are expected once the other quits.
		coins = PlayerInfo.myInfo.coins;
		b.Room("quit", new Dictionary<string, object>());
		Harness.Until(() => Board().teamMap[0].status == TeamStatus.Finished && PlayerInfo.myInfo.coins == coins + 475);
		Assert.Contains("[QUIT]", Harness.Screen);
		Assert.Contains("YOU WON!", Harness.Screen);
		Assert.Contains("YOU'VE WON 475 COINS!", Harness.Screen);
		Assert.Equal(wins + 1, (uint)PlayerInfo.myInfo.wins);
		Harness.NoExceptions();
	}

	[Fact]
	public void TooFewCoinsAndAFailedRoomLeaveTheMenuReadyToPlayAgain()
	{
		Opponent("tfb");
		Harness.Register(Harness.UniqueName("tfa"));
		Harness.Run("call MainUI openOnlinePanel Canvas/OnlineMultiplayer");
		// Fifty coins cannot pay the entry, so no game is made.
		PlayerInfo.myInfo.coins = 50;
		Harness.Run("call OnlineMultiplayerUI play");
		Assert.True(Harness.Shows("TOO FEW COINS!"), Harness.Screen);
		Assert.Null(LudoGame.currentGame);

		// The server cannot be reached: the room fails to start and the current game is cleared.
		PlayerInfo.myInfo.coins = 1000;
		// The universal client is closed and the server address pointed at a port that does not
		// answer. The address is put back right after play starts its connection, so the next play
		// reaches the server again.
		string server = System.Environment.GetEnvironmentVariable("LUDO_SERVER");
		LBClient.universal.close();
		System.Environment.SetEnvironmentVariable("LUDO_SERVER", "localhost:1");
		Harness.Run("call OnlineMultiplayerUI play");
		System.Environment.SetEnvironmentVariable("LUDO_SERVER", server);
		Harness.Until(() => LudoGame.currentGame == null);
		Assert.StartsWith("scene: menu", Harness.Screen);
		// Playing again after the failure must reach the waiting board.
		Harness.Run("call OnlineMultiplayerUI play");
		Harness.Until(() => Harness.Shows("WAITING FOR PLAYERS..."));
		Harness.NoExceptions();
	}

	[Fact]
	public void FriendsRoomShowsItsCodeJoinsByCodeAndStartsOnStart()
	{
		var b = Opponent("frb");
		Harness.Register(Harness.UniqueName("fra"));
		Harness.Run("call MainUI openOnlinePanel Canvas/OnlineFriends");
		// A code that names no room must leave the menu with no current game.
		Harness.Run("type Canvas/OnlineFriends/JoinSection/InputField nocode");
		Harness.Run("call OnlineFriendsUI joinRoom");
		Harness.Until(() => LudoGame.currentGame == null && Harness.Shows("No such room"));
		Assert.StartsWith("scene: menu", Harness.Screen);

		string code = CreateAndJoin(b);
		Assert.Contains("CODE: " + code, Harness.Screen);
		Assert.Contains("\"2 PLAYERS - WINNER GETS 190~\"", Harness.Screen);
		Harness.Run("click Canvas/MatchMaking/Board/LookingForPlayers/StartButton");
		Harness.Until(() => Board().gameLogic.matchStarted && Board().teamList.Count == 2);
		// The other joins at seat 2, facing us.
		Assert.Equal(b.name, Board().teamMap[2].teamInfo.uuid);
		Assert.True(b.Got("start_match"));
		Harness.NoExceptions();
	}

	[Fact]
	public void ChatSendsToBothAndAPaidEmojiIsPaidOnlyWhenShown()
	{
		var b = StartedMatch("chb");
		// The dump ends each element's line with a newline, so this matches the SEND button
		// exactly.
		Assert.Contains("CustomChatButton \"SEND\"\n", Harness.Screen);
		uint coins = PlayerInfo.myInfo.coins;
		Harness.Run("click Canvas/MessageUI/ScrollContentText/MessageButton(Clone)");
		// The first message button sends Hi! to the other and shows it above our seat.
		Harness.Until(() => Board().teamMap[0].showingMessage() && b.Got("text_message"));
		Assert.Equal("Hi!", b.Last("text_message").Value<string>("message"));
		Harness.Run("click Canvas/MessageUI/ScrollContentEmoji/EmojiButton(Clone)");
		// While our message still shows, a paid emoji is not shown and costs nothing.
		Assert.Equal(coins, PlayerInfo.myInfo.coins);
		Harness.Until(() => !Board().teamMap[0].showingMessage(), 6);
		Harness.Run("click Canvas/MessageUI/ScrollContentEmoji/EmojiButton(Clone)");
		// Once the message is gone the emoji shows and costs 20; the other gets the emoji's index
		// after the bar.
		Assert.Equal(coins - 20, PlayerInfo.myInfo.coins);
		Harness.Until(() => b.Last("text_message").Value<string>("message") == "|0");

		b.Room("text_message", new Dictionary<string, object> { ["message"] = "Bye! Bye!", ["cost"] = 0 });
		Harness.Until(() => Board().teamMap[2].showingMessage());
		Assert.Contains("\"Bye! Bye!\"", Harness.Screen);
		Harness.NoExceptions();
	}

	[Fact]
	public void PowerupsAreSentPaidAndShownOnBothBoards()
	{
		var b = StartedMatch("pub");
		// Online play hides the powerups button, so the tests call the panel's handlers directly.
		Assert.DoesNotContain("PowerupsButton", Harness.Screen);
		Harness.Run("call LudoBoard tryRoll 6");
		Harness.Until(() => Board().isWaitingForTeamForMove());
		Harness.Run("tap -5 -2");
		Harness.Until(() => Board().teamMap[0].players[0].isMovementActive());
		uint coins = PlayerInfo.myInfo.coins;
		// The panel's own handlers, the panel opened as its (hidden) button does.
		Harness.Run("call GameUI powerupsButtonPressed");
		Assert.Contains("BUY FOR " + LBClient.hnPowerupCost + "~", Harness.Screen);
		Harness.Run("call GameUI requesthigherNumbers");
		Harness.Until(() => Board().teamMap[0].higherNumbersActivated && b.Got("activate_higher_numbers"));
		// Buying higher numbers closes the panel.
		Harness.Until(() => !Harness.Shows("PowerupsPanel"));
		Harness.Run("call GameUI powerupsButtonPressed");
		Harness.Run("call GameUI requestImmunity");
		Assert.True(Board().gameUI.selectingImmunity);
		// finishImmunity takes the pawn index, and the other receives it as index.
		Harness.Run("call GameUI finishImmunity 0");
		Harness.Until(() => Board().teamMap[0].players[0].isImmune && b.Got("activate_immunity"));
		Assert.Equal(0, b.Last("activate_immunity").Value<int>("index"));
		// The server's count, read back as the menu does (the login panel's handler is not for the game scene).
		LBClient.universal.mapResponseFor("info_request", (result, info) => { });
		LBClient.universal.requestInfo();
		Harness.Frames(5);
		// Both powerups are paid from the coins on the server.
		Assert.Equal(coins - LBClient.hnPowerupCost - LBClient.immunityPowerupCost, PlayerInfo.myInfo.coins);
		Harness.NoExceptions();
	}

	[Fact]
	public void MissedTurnsCostChancesOnBothBoardsUntilYouTookTooLong()
	{
		var b = StartedMatch("tmb");
		// Half a second per turn makes every turn time out. The timeout is server state shared by
		// all tests, so the finally block restores 30.
		Harness.Server.TurnTimeout = 0.5f;
		try {
			Harness.Frames(3);
			var ui = Board().teamMap[0].playerUI;
			// Our turn timer is counting down.
			Assert.True(ui.fill.enabled && ui.fill.fillAmount < 1);
			for (int missed = 1; missed <= 5; missed++) {
				// Each missed turn costs a chance, and the other sees the count before our board
				// does.
				Paced(() => b.Last("chance_refresh")?.Value<int>("chances") == 5 - missed);
				Paced(() => Board().teamMap[0].chances == 5 - missed);
				if (missed < 5) {
					// Between misses the other plays a 1, which with no pawn out hands the turn
					// back to us; after the fifth miss the game is over.
					Paced(() => b.Last("set_current")?.Value<string>("uuid") == b.name);
					b.Room("rolled_die", new Dictionary<string, object> { ["number"] = 1 });
				}
			}
			Assert.Contains("\"YOU TOOK TOO LONG\"", Harness.Screen);
			Assert.Contains("\"GAME OVER\"", Harness.Screen);
		} finally { Harness.Server.TurnTimeout = 30; }
		Harness.NoExceptions();
	}

	[Fact]
	public void LeavingWarnsOfTheLossCountsItAndTheOtherWins()
	{
		var b = StartedMatch("lvb");
		int losses = PlayerInfo.myInfo.losses;
		// Leaving a started match asks first and warns of the loss.
		Harness.Run("call GameUI leaveOnConfirm");
		Assert.Contains("LEAVING NOW WILL RESULT IN A LOSS!", Harness.Screen);
		Harness.Run("click Canvas/AlertPopup(Clone)/ButtonsH/Button0");
		Harness.Until(() => Harness.Screen.StartsWith("scene: menu") && b.Got("player_finished"));
		Assert.Equal(losses + 1, PlayerInfo.myInfo.losses);
		// The other is paid 190 as the only player left.
		Assert.Equal(190, b.Last("player_finished").Value<int>("coins"));
		Harness.NoExceptions();
	}

	[Fact]
	public void TheOtherLeavingWhileOurRollIsUnderWayLeavesOnlyTheWin()
	{
		var b = StartedMatch("lrb");
		uint coins = PlayerInfo.myInfo.coins;
		LBClient.universal.autoPilotHumanTeam = true;
		try {
			// Our die still rolls when the other quits; its move reaches the server after the match ended there.
			Harness.Run("call LudoBoard tryRoll 6");
			b.Room("quit", new Dictionary<string, object>());
			Harness.Until(() => PlayerInfo.myInfo.coins == coins + 190 && Board().teamMap[0].players.Any(p => p.path.totalSteps == 0));
			// Sixty more frames give a late error reply time to show; no alert may appear.
			Harness.Frames(60);
		} finally { LBClient.universal.autoPilotHumanTeam = false; }
		Assert.Contains("YOU'VE WON 190 COINS!", Harness.Screen);
		Assert.DoesNotContain("AlertPopup", Harness.Screen);
		Harness.NoExceptions();
	}

	[Fact]
	public void SilenceShowsDisconnectedAndReconnectSyncsTheBoard()
	{
		var b = StartedMatch("dcb");
		Harness.Run("call LudoBoard tryRoll 3");
		Harness.Until(() => b.Last("set_current")?.Value<string>("uuid") == b.name);
		// The other sends nothing, so after up to 60 the client shows it is disconnected; the
		// other then plays a 6 and a move that this client missed.
		Harness.Until(() => Harness.Shows("DISCONNECTED"), 60);
		b.Room("rolled_die", new Dictionary<string, object> { ["number"] = 6 });
		b.Room("move_pawn", new Dictionary<string, object> { ["index"] = 1, ["steps"] = 6 });
		// Button0 reconnects, and the board syncs to the server: the other's pawn is out and,
		// after its 6, it is still the other's turn.
		Harness.Run("click Canvas/AlertPopup(Clone)/ButtonsV/Button0");
		Harness.Until(() => Board().teamMap[2].players[1].path.totalSteps == 0);
		Assert.True(LBClient.universal.isConnected);
		Assert.Equal(2, Board().current);
		Harness.NoExceptions();
	}

	[Fact]
	public void StartMatchTurnsTheSeatsSoWeSitAtSeatZero()
	{
		var b = Opponent("srb");
		string a = Harness.UniqueName("sra");
		Harness.Register(a);
		Harness.Run("call MainUI openOnlinePanel Canvas/OnlineFriends");
		// Toggle1 picks colour 1.
		Harness.Run("click Canvas/OnlineFriends/ColourSelection/Toggle1");
		Harness.Run("call OnlineFriendsUI createRoom");
		Harness.Until(() => Harness.Shows("WAITING FOR YOUR FRIENDS..."));
		var game = Board().gameLogic;
		Read(game, "new_player", new JObject { ["player"] = Record("xplayer") });
		Read(game, "new_player", new JObject { ["player"] = Record("yplayer") });
		// Server seats turn by one so that we sit at seat 0: ours 3 goes to 0, xplayer's 0 to 1,
		// yplayer's 1 to 2, and seat 3 stays empty.
		Read(game, "start_match", new JObject { ["game"] = new JObject { ["gametype"] = 2, ["roomUUID"] = game.roomUUID, ["timeout"] = 30,
			["players"] = new JObject { [a] = 3, ["xplayer"] = 0, ["yplayer"] = 1 } } });
		Harness.Frames(5);
		var board = Board();
		Assert.Equal(3, board.teamList.Count);
		// Colours follow the turned seats from ours: seat 0 colour 1, seat 1 colour 2.
		Assert.True(board.teamMap[0].teamInfo.uuid == a && board.teamMap[0] is HumanTeam && board.teamMap[0].color.index == 1);
		Assert.True(board.teamMap[1].teamInfo.uuid == "xplayer" && board.teamMap[1] is RemoteTeam && board.teamMap[1].color.index == 2);
		Assert.True(board.teamMap[2].teamInfo.uuid == "yplayer" && board.teamMap[3] == null);
		// The current seat is turned as well: xplayer is current at our seat 1.
		Assert.Equal(1, board.current);
		Harness.NoExceptions();
	}

	[Fact]
	public void MovePawnAndSyncPlaceOwnAndOtherPawnsAndCapturesSendPawnsHome()
	{
		var b = StartedMatch("mpb");
		var board = Board();
		Pawn mine = board.teamMap[0].players[0], theirs = board.teamMap[2].players[0];
		// Our own move the server reports otherwise is placed at once; another's pawn walks there.
		Read(board.gameLogic, "move_pawn", new JObject { ["uuid"] = PlayerInfo.myInfo.uuid, ["index"] = 0, ["total_steps"] = 27 });
		Assert.Equal(27, mine.path.totalSteps);
		Read(board.gameLogic, "move_pawn", new JObject { ["uuid"] = b.name, ["index"] = 0, ["total_steps"] = 0 });
		// Sixty frames give their pawn time to walk onto its square.
		Harness.Frames(60);
		Assert.Equal(0, theirs.path.totalSteps);
		// Their step 1 is our step 27: our pawn is captured and goes home.
		Read(board.gameLogic, "move_pawn", new JObject { ["uuid"] = b.name, ["index"] = 0, ["total_steps"] = 1 });
		Harness.Until(() => mine.path.totalSteps == -1);
		Assert.Equal(1, theirs.path.totalSteps);
		// A pawn the server has at fewer steps is sent back at once.
		Read(board.gameLogic, "move_pawn", new JObject { ["uuid"] = b.name, ["index"] = 0, ["total_steps"] = -1 });
		Assert.Equal(-1, theirs.path.totalSteps);

		// Each array holds the four pawns' steps followed by the team's chances; current names the
		// other, who sits at seat 2.
		Read(board.gameLogic, "sync", new JObject { ["current"] = b.name, [PlayerInfo.myInfo.uuid] = new JArray(5, -1, 56, -1, 3),
			[b.name] = new JArray(-1, 10, -1, -1, 4) });
		Assert.True(mine.path.totalSteps == 5 && board.teamMap[0].players[2].hasReachedEnd() && board.teamMap[2].players[1].path.totalSteps == 10);
		Assert.True(board.teamMap[0].chances == 3 && board.teamMap[2].chances == 4 && board.current == 2);
		Harness.NoExceptions();
	}

	[Fact]
	public void AChallengeDoublesTheEntryAndThePrize()
	{
		var b = Opponent("chb");
		Harness.Register(Harness.UniqueName("cha"));
		uint coins = PlayerInfo.myInfo.coins;
		Harness.Run("call MainUI openOnlinePanel Canvas/OnlineMultiplayer");
		LudoGame.currentGame = new LudoGame(Object.FindObjectOfType<OnlineMultiplayerUI>(), 0);
		// A challenge names the other. The other finds the room from its challenge message and
		// joins it by its roomUUID.
		LudoGame.currentGame.createRoom(true, 0, b.name);
		Harness.Until(() => b.Got("challenge") && Harness.Shows("WAITING FOR YOUR OPPONENT..."));
		b.Send("join_room", new Dictionary<string, object> { ["roomUUID"] = b.Last("challenge").Value<string>("roomUUID") });
		Harness.Until(() => Board().gameLogic.matchStarted && Board().teamList.Count == 2);
		// The expected 200 entry and 380 prize are what the test's name calls doubled.
		Assert.Equal(coins - 200, PlayerInfo.myInfo.coins);
		Assert.Contains("Win and get 380~!", Harness.Screen);
		b.Room("quit", new Dictionary<string, object>());
		Harness.Until(() => PlayerInfo.myInfo.coins == coins - 200 + 380);
		Harness.NoExceptions();
	}

	// ---- helpers ----

	static LudoBoard Board() => Object.FindObjectOfType<LudoBoard>();

	/// <summary>Boots the menu and registers the other player, a second LBClient driven by the test.</summary>
	static Other Opponent(string prefix)
	{
		// Each test starts from a new boot, and the other gets a fresh name from the prefix.
		Harness.Boot();
		var o = new Other { name = Harness.UniqueName(prefix) };
		// Room messages and challenges land in the other's queue. A challenge is tagged with
		// room_function so Last and Got can find it.
		o.client.mapResponseFor("room", (r, p) => o.room.Enqueue(p));
		o.client.mapResponseFor("challenge", (r, p) => { p["room_function"] = "challenge"; o.room.Enqueue(p); });
		o.client.registerPlayer(o.name, "key" + o.name, null, "");
		// The wait shows that registering the other fills the shared PlayerInfo.myInfo. It is
		// cleared so that the player under test can register next.
		Harness.Until(() => PlayerInfo.myInfo != null && PlayerInfo.myInfo.uuid == o.name);
		PlayerInfo.myInfo = null;
		return o;
	}

	/// <summary>Creates a friends room through the menu; the other joins by its code.</summary>
	static string CreateAndJoin(Other b)
	{
		Harness.Run("call MainUI openOnlinePanel Canvas/OnlineFriends");
		Harness.Run("call OnlineFriendsUI createRoom");
		Harness.Until(() => Harness.Shows("WAITING FOR YOUR FRIENDS..."));
		string code = Board().gameLogic.roomUUID;
		// The other joins with the code in lower case, and the join must still succeed.
		b.Send("join_room", new Dictionary<string, object> { ["roomUUID"] = code.ToLower() });
		// The wait ends once the other is told the room started and its name shows at seat 2.
		Harness.Until(() => b.Got("room_started") && Harness.Shows("PlayerUI2/Text \"" + b.name));
		return code;
	}

	/// <summary>A started two-player friends match: we sit at seat 0 and play first.</summary>
	static Other StartedMatch(string prefix)
	{
		var b = Opponent(prefix);
		Harness.Register(Harness.UniqueName(prefix));
		// The player under test made the room, so it starts the match and sits at seat 0.
		CreateAndJoin(b);
		Harness.Run("call GameUI startMatch");
		Harness.Until(() => Board().gameLogic.matchStarted && Board().teamList.Count == 2 && b.Got("start_match"));
		return b;
	}

	/// <summary>Frames slower than the clock, so that the client's timers never run ahead of the server's.</summary>
	static void Paced(System.Func<bool> condition)
	{
		// Up to 200 rounds of one frame and 50 ms of real time, about ten seconds. The real clock
		// keeps the server's timeouts in step with the client's frames.
		for (int i = 0; i < 200 && !condition(); i++) { Harness.Frames(1); System.Threading.Thread.Sleep(50); }
		Assert.True(condition(), Harness.Screen);
	}

	static void Read(LudoGame game, string fn, JObject ps)
	{
		// Tags the message as the room message fn and passes it to readData with an OK result, as
		// if the server sent it.
		ps["room_function"] = fn;
		game.readData(LBClientResult.OK, ps);
	}

	/// <summary>
	/// A player record as new_player carries it, with the given uuid.
	/// </summary>
	static JArray Record(string uuid) => new JArray(uuid, 1000, 0, 0, 0, 9, "ppIndex1");

	/// <summary>
	/// The second player, kept apart from the universal client the scenes use.
	/// </summary>
	class Other
	{
		public string name;
		public LBClient client = new LBClient();
		/// <summary>
		/// A ConcurrentQueue, since replies may arrive off the test's thread; searching it
		/// enumerates a snapshot.
		/// </summary>
		public ConcurrentQueue<JObject> room = new ConcurrentQueue<JObject>();

		public void Send(string fn, Dictionary<string, object> ps) => client.sendData(fn, ps);

		public void Room(string fn, Dictionary<string, object> ps)
		{
			ps["room_function"] = fn;
			// Room messages go to the room of the last room_started, so the other must have joined
			// a room first; five frames then let our client take the message.
			client.sendData(Last("room_started").Value<string>("roomUUID"), ps);
			Harness.Frames(5);
		}

		/// <summary>
		/// The newest queued message with that room_function, or null.
		/// </summary>
		public JObject Last(string fn) => room.LastOrDefault(p => p.Value<string>("room_function") == fn);

		public bool Got(string fn) => Last(fn) != null;
	}
}
