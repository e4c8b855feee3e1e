/*
 * Plays whole offline matches through the menu and game scenes, then reads the outcome from the
 * board, the saved preferences and Harness.Screen, the text dump of the screen. Each test boots
 * the program and either starts a game from the menu or loads a saved state. It then moves the
 * game on with forced rolls, taps and frames of 0.1 s. The Offline helpers hold these steps: Load
 * sets LudoGame.currentGame before the game scene loads, Roll forces a face and waits for the die,
 * and Move and Tap touch a world point. Seeded random numbers make the computer's play repeat on
 * every run.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Offline play (jobs 12 to 15): against the computer, local multiplayer, leave and continue, and the rules
// of Team, Pawn, PiecePath and LudoBoard, each in the game scene that host/ builds.
public class OfflinePlayTests
{
	[Fact]
	public void ComputerGamePlaysToItsGameOverPanel()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("cg"));
		uint coins = PlayerInfo.myInfo.coins;
		UnityEngine.Random.InitState(23);
		// The human seat plays itself too. The flag is static on the shared client, so the finally
		// block clears it even when an assertion fails, and later tests are not run by the
		// autopilot.
		LBClient.universal.autoPilotHumanTeam = true;
		try {
			Harness.Run("call ComputerGameUI setPlayerCount 4");
			Harness.Run("call ComputerGameUI toggledPieceType 1");
			Harness.Run("call ComputerGameUI play");
			var board = Offline.Board;
			// Hero colour 1 gives seat i the colour (1 + i) mod 4: seat 2 gets 3 and seat 3 gets
			// 0.
			Assert.Equal(1, board.teamMap[0].color.index);
			Assert.Equal(3, board.teamMap[2].color.index);
			Assert.Equal(0, board.teamMap[3].color.index);
			Assert.IsType<CGTeam>(board.teamMap[2]);
			Assert.Equal(90f, board.transform.Find("BoardBG").eulerAngles.z, 1);
			// Up to 40000 frames, an hour of game time, for the match to end.
			Offline.Step(() => board.gameEnded, 40000);
		} finally { LBClient.universal.autoPilotHumanTeam = false; }
		Harness.Frames(5);
		Assert.Contains("CONGRATULATIONS!", Harness.Screen);
		Assert.Contains("YOU WON!", Harness.Screen);
		Assert.Contains("YOU'VE WON 250 COINS!", Harness.Screen);
		// The 250 is paid on top of the coins read before play, and the finished game deletes the
		// sp_game save.
		Assert.Equal(coins + 250, PlayerInfo.myInfo.coins);
		Assert.Equal(1, Utils.prefs.get<int>("cg_games_won", 0));
		Assert.Equal(1, Utils.prefs.get<int>("pref_color"));
		Assert.Null(Utils.prefs.get<JObject>("sp_game", null));
		Harness.NoExceptions();
	}

	[Fact]
	public void LocalGameIsPlayedByTaps()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("lm"));
		UnityEngine.Random.InitState(5);
		// With three colours switched off only one is left, so play must refuse with an alert and
		// stay in the menu.
		foreach (var colour in new[] { "yellow", "blue", "red" }) Harness.Run("call LocalMultiplayerUI " + colour + "Toggled false");
		Harness.Run("call LocalMultiplayerUI play");
		Assert.Contains("PLEASE SELECT AT LEAST 2 COLORS!", Harness.Screen);
		Assert.StartsWith("scene: menu", Harness.Screen);
		Harness.Run("call LocalMultiplayerUI blueToggled true");
		Harness.Run("call LocalMultiplayerUI play");
		var board = Offline.Board;
		// Switching blue back on leaves seats 1 and 3; seat 1 plays first, and the screen names it
		// PLAYER 2 (seat plus one).
		Assert.Equal(new[] { 1, 3 }, board.teamList.Select(t => t.index));
		Assert.All(board.teamList, t => Assert.IsType<HumanTeam>(t));
		Assert.Equal(1, board.current);
		Assert.Contains("PLAYER 2", Harness.Screen);

		for (int i = 0; i < 3000 && !board.gameEnded; i++) {
			var team = board.teamMap[board.current];
			// The loop waits while the die spins or a rolled number waits for a move timer.
			// Otherwise it taps the last movable pawn of the current team, or the die when nothing
			// is rolled. The cap of 3000 rounds stops a stuck game, and the assertion after the
			// loop then fails with the screen dump.
			if (board.die.animating || (team.currentNum > 0 && !board.isTiming())) PlayerLoop.Step(0.1f);
			else Offline.Tap(team.currentNum > 0 ? team.movablePawns(team.currentNum).Last().transform.position : board.die.transform.position);
		}
		Assert.True(board.gameEnded, Harness.Screen);
		Harness.Frames(5);
		Assert.Contains("GREAT GAME!", Harness.Screen);
		Assert.Contains("PLAYER " + (board.teamsEnded()[0].index + 1) + " WON THE MATCH", Harness.Screen);
		Assert.Null(Utils.prefs.get<JObject>("lm_game", null));
		Harness.NoExceptions();
	}

	[Fact]
	public void LeftGameIsSavedAndContinued()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("lc"));
		UnityEngine.Random.InitState(7);
		LBClient.universal.autoPilotHumanTeam = true;
		try {
			Harness.Run("call ComputerGameUI setPlayerCount 3");
			Harness.Run("call ComputerGameUI toggledPieceType 2");
			Harness.Run("call ComputerGameUI play");
			var board = Offline.Board;
			// Waits until at least four pawns are out, so the saved state holds real steps, then
			// notes the steps and the current seat to compare after continuing.
			Offline.Step(() => board.teamList.Sum(t => t.players.Count(p => p.isMovementActive())) >= 4, 5000);
			var steps = Offline.Steps(board);
			int current = board.current;

			Harness.Run("key escape");
			Assert.Contains("SURE YOU WANT TO LEAVE?", Harness.Screen);
			// Button0 of the leave alert confirms, and leaving saves the game under sp_game.
			Harness.Run("click Canvas/AlertPopup(Clone)/ButtonsH/Button0");
			Assert.StartsWith("scene: menu", Harness.Screen);
			var saved = Utils.prefs.get<JObject>("sp_game", null);
			Assert.Equal(2, saved.Value<int>("hero_piece"));
			Assert.Equal(current, saved.Value<int>("current"));
			Assert.Equal(2, UnityEngine.Object.FindObjectOfType<ComputerGameUI>().selectedColorIndex);

			Harness.Run("call MainUI openComputerPanel Canvas/Computer");
			Assert.Contains("\"NEW GAME\"", Harness.Screen);
			Assert.Contains("\"CANCEL\"", Harness.Screen);
			// Reopening the computer panel finds the save and offers NEW GAME or CANCEL in a
			// vertical alert; Button1 restores the saved board, seats and colours unchanged.
			Harness.Run("click Canvas/AlertPopup(Clone)/ButtonsV/Button1");
			board = Offline.Board;
			Assert.Equal(current, board.current);
			Assert.Equal(steps, Offline.Steps(board));
			// Three players with hero colour 2 take colours 2, 3 and 0.
			Assert.Equal(new[] { 2, 3, 0 }, board.teamList.Select(t => t.color.index));
			Assert.IsType<CGTeam>(board.teamMap[1]);

			// A finished game leaves no saved game: the panel opens straight away.
			Offline.Step(() => board.gameEnded, 40000);
		} finally { LBClient.universal.autoPilotHumanTeam = false; }
		Harness.Run("click Canvas/GameOverPanel/LeaveButton");
		Assert.Null(Utils.prefs.get<JObject>("sp_game", null));
		Harness.Run("call MainUI openComputerPanel Canvas/Computer");
		Assert.DoesNotContain("SAVED GAME", Harness.Screen);
		Assert.Contains("Canvas/Computer/PlayButton", Harness.Screen);
		Harness.NoExceptions();
	}

	[Fact]
	public void YardNeedsASixHomeIsExactAndSixOrHomeRepeatsTheTurn()
	{
		Harness.Boot();
		// Seat 0 has three pawns in the yard and one at step 53; seat 2 is all in the yard.
		var board = Offline.Load("{'current': 0, 'team_0': [-1, -1, -1, 53], 'team_2': [-1, -1, -1, -1]}");
		Pawn[] own = board.teamMap[0].players;
		Assert.False(own[0].canMove(5));
		Assert.True(own[0].canMove(6));
		Assert.True(own[3].canMove(3));
		// A pawn at 53 can go home on an exact 3; a 4 would overshoot.
		Assert.False(own[3].canMove(4));

		Offline.Roll(board, 4);
		// With no pawn able to move on a 4, the turn passes to seat 2, whose 5 passes it back.
		Assert.Equal(2, board.current);
		// The die stopped on the rolled face (4 is turned 180 degrees about x).
		Assert.True(Mathf.Abs(Quaternion.Dot(Quaternion.Euler(180, 0, 0), board.die.transform.rotation)) > 0.9999f, board.die.transform.eulerAngles.ToString());
		Offline.Roll(board, 5);
		Assert.Equal(0, board.current);

		Offline.Roll(board, 6);
		Assert.True(board.isWaitingForTeamForMove());
		Offline.Move(own[0]);
		Assert.Equal(0, own[0].path.totalSteps);
		// A 6 keeps the turn.
		Assert.Equal(0, board.current);

		Offline.Roll(board, 3);
		Offline.Move(own[3]);
		Assert.True(own[3].hasReachedEnd());
		// Reaching home keeps the turn too.
		Assert.Equal(0, board.current);

		Offline.Roll(board, 2);
		Assert.Equal(2, own[0].path.totalSteps);
		// A 2 moves the only movable pawn by itself and passes the turn.
		Assert.Equal(2, board.current);
		Harness.NoExceptions();
	}

	[Fact]
	public void OfflinePowerupsShieldTheTappedPawnAndBoostTheNextFiveTurnsOfTheirOwn()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("pw"));
		// Seat 0 has one pawn out, at step 5.
		var board = Offline.Load("{'current': 0, 'team_0': [5, -1, -1, -1], 'team_2': [-1, -1, -1, -1]}");
		Team hero = board.teamMap[0];
		// The panel's own handlers, the panel opened as its (hidden) button does; the pawn is picked by a tap.
		Harness.Run("call GameUI powerupsButtonPressed");
		Harness.Run("call GameUI requestImmunity");
		Offline.Tap(hero.players[0].transform.position);
		Assert.True(hero.players[0].isImmune);
		Harness.Run("call GameUI powerupsButtonPressed");
		Harness.Run("call GameUI requesthigherNumbers");
		Assert.True(hero.higherNumbersActivated);

		// Each round, seat 0's 1 moves its only pawn and seat 2's 1 passes the turn back. Higher
		// numbers and the die effect stay on through five of seat 0's turns and are off after the
		// sixth.
		for (int turn = 1; turn <= 6; turn++) {
			Offline.Roll(board, 1);
			Offline.Roll(board, 1);
			Assert.Equal(0, board.current);
			Assert.Equal(turn <= 5, hero.higherNumbersActivated);
			Assert.Equal(turn <= 5, Program.Find("DieEffect").activeSelf);
		}
		Harness.NoExceptions();
	}

	[Fact]
	public void CapturesSendPawnsHomeExceptOnSafeSquaresOrWhenImmune()
	{
		// Seat 0's 10 + 5 reaches 15, where seat 1's unprotected pawn is captured. 23 + 6 reaches
		// 29, where seat 1's pawn is immune. 17 + 4 reaches 21, a square where both pawns stay.
		Harness.Boot();
		// Seat 1 counts from seat 0's step 13: its 2, 8 and 16 are seat 0's 15, 21 and 29.
		var board = Offline.Load("{'current': 0, 'team_0': [10, 17, 23, -1], 'team_1': [2, 8, 16, -1]}");
		Pawn[] own = board.teamMap[0].players, other = board.teamMap[1].players;
		other[2].becomeImmune();

		Offline.Roll(board, 5);
		Offline.Move(own[0]);
		Assert.Equal(-1, other[0].path.totalSteps);
		Assert.Equal(board.teamMap[1].initalPawnPositions[0], other[0].transform.localPosition);
		// A capture keeps the turn for seat 0.
		Assert.Equal(0, board.current);

		Offline.Roll(board, 6);
		Offline.Move(own[2]);
		Assert.Equal(16, other[2].path.totalSteps);
		Assert.Equal(0.5f, own[2].transform.localScale.x);
		Assert.Equal(0.5f, other[2].transform.localScale.x);
		Assert.NotEqual(own[2].transform.position, other[2].transform.position);
		Assert.Equal(0, board.current);

		Offline.Roll(board, 4);
		Offline.Move(own[1]);
		Assert.Equal(21, own[1].path.totalSteps);
		Assert.Equal(8, other[1].path.totalSteps);
		// A 4 with no capture passes the turn to seat 1.
		Assert.Equal(1, board.current);

		// Seat 1's turn turns the pawns (surround mode): the two on one square stay apart at half size, and
		// a pawn seat 1 captures ends at its yard position.
		Assert.Equal(0.5f, own[1].transform.localScale.x);
		Assert.NotEqual((Vector2)own[1].transform.position, (Vector2)other[1].transform.position);
		Offline.Roll(board, 6);
		Offline.Move(other[0]);
		Offline.Roll(board, 2);
		// Seat 1's 6 brings its captured pawn out at its step 0; the extra turn's 2 lands it on
		// step 2, seat 0's 15, where seat 0's pawn now stands.
		Offline.Move(other[0]);
		Assert.Equal(-1, own[0].path.totalSteps);
		Assert.Equal((Vector2)board.teamMap[0].initalPawnPositions[0], (Vector2)own[0].transform.localPosition);
		Harness.NoExceptions();
	}

	[Fact]
	public void FinishedTeamsAreSkippedAndPlacedInFinishingOrder()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("fin"));
		// Seat 1 has finished on load. Seat 2 needs a single 1 for its last pawn, and seat 3 is
		// then set to Quit.
		var board = Offline.Load("{'current': 0, 'team_0': [-1, -1, -1, -1], 'team_1': [56, 56, 56, 56], 'team_2': [56, 56, 56, 55], 'team_3': [-1, -1, -1, -1]}");
		Assert.Equal(TeamStatus.Finished, board.teamMap[1].status);
		Assert.Equal(1, board.teamMap[1].position);
		board.teamMap[3].updateStatus(TeamStatus.Quit);
		Assert.False(board.gameEnded);

		Offline.Roll(board, 1);
		// Seat 0 cannot move on a 1 with all pawns in the yard, and the turn skips finished seat
		// 1.
		Assert.Equal(2, board.current);
		Offline.Roll(board, 2);
		// Seat 2's pawn at 55 cannot use a 2, and the turn skips quit seat 3.
		Assert.Equal(0, board.current);
		Offline.Roll(board, 1);
		Offline.Roll(board, 1);
		// Seat 2's last 1 finishes it, which leaves only seat 0 playing, and the game ends.
		Assert.True(board.gameEnded);
		Assert.Equal(new[] { 1, 2, 0 }, board.teamsEnded().Select(t => t.index));
		// Places follow finishing order, seat 0 comes last, and the quit seat keeps −1; PLAYER 2
		// is seat 1 plus one.
		Assert.Equal(new[] { 3, 1, 2, -1 }, board.teamList.Select(t => t.position));
		Harness.Frames(5);
		Assert.Contains("PLAYER 2 WON THE MATCH", Harness.Screen);
		Harness.NoExceptions();
	}

	[Fact]
	public void CurrentStateAndLoadStateGiveBackTheSameBoard()
	{
		Harness.Boot();
		// Seat 2's step 31 is seat 0's step 5: three pawns share that square, in a 2 by 2 grid.
		string local = "{'current': 2, 'team_0': [5, 5, -1, 56], 'team_2': [31, -1, 51, 0]}";
		var board = Offline.Load(local);
		// The state written back from the board must equal the loaded JSON token for token.
		Assert.True(JToken.DeepEquals(JObject.Parse(local), board.currentState()), board.currentState().ToString());
		var shared = new[] { board.teamMap[0].players[0], board.teamMap[0].players[1], board.teamMap[2].players[0] };
		Assert.All(shared, p => Assert.Equal(0.5f, p.transform.localScale.x));
		Assert.Equal(3, shared.Select(p => p.transform.position).Distinct().Count());

		string computer = "{'hero_piece': 3, 'current': 1, 'team_0': [12, -1, -1, -1], 'team_1': [0, 50, -1, -1], 'team_2': [-1, -1, -1, -1], 'team_3': [7, 7, 7, 7]}";
		board = Offline.Load(computer);
		Assert.True(JToken.DeepEquals(JObject.Parse(computer), board.currentState()), board.currentState().ToString());
		// hero_piece 3 gives seat 0 colour 3.
		Assert.Equal(3, board.teamMap[0].color.index);
		Harness.NoExceptions();
	}
}

static class Offline
{
	/// <summary>
	/// Finds the LudoBoard of the scene that is loaded now, so callers fetch it again after a scene
	/// change.
	/// </summary>
	public static LudoBoard Board => UnityEngine.Object.FindObjectOfType<LudoBoard>();

	/// <summary>Steps frames of 0.1 s until the condition holds.</summary>
	public static void Step(Func<bool> done, int max)
	{
		// After max frames the condition is checked once more, and a failure carries the screen
		// dump.
		for (int i = 0; i < max && !done(); i++) PlayerLoop.Step(0.1f);
		Assert.True(done(), Harness.Screen);
	}

	/// <summary>Starts the game scene from a saved state, as CONTINUE does.</summary>
	public static LudoBoard Load(string state)
	{
		// The game must be set before the scene loads; three frames let the board build its teams
		// and pawns.
		LudoGame.currentGame = new LudoGame(JObject.Parse(state));
		SceneManager.LoadScene("game");
		Harness.Frames(3);
		return Board;
	}

	/// <summary>The current team rolls n; a single movable pawn moves by itself to its end.</summary>
	public static void Roll(LudoBoard board, int n)
	{
		// The wait on the die is capped at 100 frames, ten seconds of game time, and completeAll
		// then finishes any move the roll set off.
		board.tryRoll(n);
		Step(() => !board.die.animating, 100);
		AnimationController.controller.completeAll();
	}

	/// <summary>A tap on a pawn that can move, then its move to the end.</summary>
	public static void Move(Pawn pawn)
	{
		// The tap picks the pawn; completeAll finishes its walk and anything the move sets off.
		Tap(pawn.transform.position);
		AnimationController.controller.completeAll();
	}

	/// <summary>
	/// The totalSteps of every pawn, grouped by team in teamList order.
	/// </summary>
	public static int[][] Steps(LudoBoard board) => board.teamList.Select(t => t.players.Select(p => p.path.totalSteps).ToArray()).ToArray();

	/// <summary>A tap at a world point (the camera maps screen x, y to the same world x, y), then one frame.</summary>
	public static void Tap(Vector3 at)
	{
		// Only x and y count; z is dropped.
		PlayerLoop.Touch(new Vector2(at.x, at.y));
		PlayerLoop.Step(0.1f);
	}
}
