/*
 * Checks the rules that run without a scene, by calling the types directly. It covers
 * DirectionInstruction's seat and step arithmetic, PiecePath turning a count into leg vectors
 * while it tracks totalSteps, the seats each LudoGame constructor lays out, and BetTierData's
 * tables. Only the path test needs a Pawn component, so it resets PlayerLoop first.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The rules that need no scene: seat arithmetic, a pawn's path, the offline match set-ups and bet tiers.
public class CoreRulesTests
{
	[Fact]
	public void SeatsTurnClockwiseAndStepsConvertBetweenSeats()
	{
		// Seats wrap around four: 3 plus one gives 0, 0 minus one gives 3, and 2 minus four comes
		// back to 2.
		Assert.Equal(0, DirectionInstruction.next(3, 1));
		Assert.Equal(1, DirectionInstruction.next(3, 2));
		Assert.Equal(3, DirectionInstruction.prev(0, 1));
		Assert.Equal(2, DirectionInstruction.prev(2, 4));

		Assert.Equal(12, DirectionInstruction.convert(12, 2, 2));
		// Seat 1 counts from seat 0's step 13, so seat 0's step 5 is 5 − 13 + 52 = 44 for seat 1
		// and step 20 is 7; seat 2 is 26 further on, so step 1 is 27.
		Assert.Equal(44, DirectionInstruction.convert(5, 0, 1));
		Assert.Equal(7, DirectionInstruction.convert(20, 0, 1));
		Assert.Equal(27, DirectionInstruction.convert(1, 0, 2));
		// Step 51 and the yard's −1 have no square on another seat, so convert gives −1 for them.
		Assert.Equal(-1, DirectionInstruction.convert(51, 0, 1));
		Assert.Equal(-1, DirectionInstruction.convert(-1, 0, 1));
	}

	[Fact]
	public void PawnPathWalksItsSeatsArmToHome()
	{
		PlayerLoop.Reset();
		var pawn = new GameObject("pawn").AddComponent<Pawn>();
		var path = new PiecePath(pawn, 0);
		path.makeMovementActive();
		Assert.True(path.isOnSafeZone());

		// A 7 from step 0 comes back as one vector per straight leg of the path, and it leaves the
		// pawn off the safe squares; one more step lands on one again.
		var moves = path.movementsFor(7);
		Assert.Equal(3, moves.Length);
		Assert.True(moves[0] == new Vector3(0, 4, 0) && moves[1] == new Vector3(-1, 1, 0) && moves[2] == new Vector3(-2, 0, 0));
		Assert.Equal(7, path.totalSteps);
		Assert.False(path.isOnSafeZone());
		path.movementsFor(1);
		Assert.True(path.isOnSafeZone());

		// A count past the end stops the pawn at maxSteps, where isAtEnd holds.
		path.movementsFor(100);
		Assert.Equal(DirectionInstruction.maxSteps, path.totalSteps);
		Assert.True(path.isAtEnd());

		// Seat 1's path is seat 0's turned a quarter clockwise: its first leg runs right.
		var seat1 = new PiecePath(pawn, 1);
		seat1.makeMovementActive();
		Assert.True(new Vector3(3, 0, 0) == seat1.movementsFor(3)[0]);
	}

	[Fact]
	public void OfflineConstructorsGiveSeatsColoursAndPlayerTypes()
	{
		var twoPlayers = new LudoGame(2, 1);
		Assert.Equal(GameType.Singleplayer, twoPlayers.gameType);
		// Each tuple is seat, colour and player type. Two players take seats 0 and 2, and hero
		// colour c gives seat i the colour (c + i) mod 4, so hero 1 puts colour 3 on seat 2.
		Assert.Equal(new[] { (0, 1, TeamType.Human), (2, 3, TeamType.CG) }, Seats(twoPlayers));
		Assert.Equal(new[] { (0, 3, TeamType.Human), (1, 0, TeamType.CG), (2, 1, TeamType.CG), (3, 2, TeamType.CG) }, Seats(new LudoGame(4, 3)));

		// A local game keeps the seats in the order given and starts at the first; each seat plays
		// its own colour.
		var local = new LudoGame(new[] { 2, 0, 3 });
		Assert.Equal(GameType.LocalMultiplayer, local.gameType);
		Assert.Equal(2, local.startIndex);
		Assert.Equal(new[] { (2, 2, TeamType.Human), (0, 0, TeamType.Human), (3, 3, TeamType.Human) }, Seats(local));

		// A saved state with hero_piece reloads as a game against the computer; without it the
		// team_ keys give human seats.
		var saved = new LudoGame(JObject.Parse("{'hero_piece': 1, 'team_0': [-1,-1,-1,-1], 'team_2': [-1,-1,-1,-1], 'current': 0}"));
		Assert.Equal(GameType.Singleplayer, saved.gameType);
		Assert.Equal(new[] { (0, 1, TeamType.Human), (2, 3, TeamType.CG) }, Seats(saved));
		var savedLocal = new LudoGame(JObject.Parse("{'team_1': [], 'team_3': [], 'current': 1}"));
		Assert.Equal(new[] { (1, 1, TeamType.Human), (3, 3, TeamType.Human) }, Seats(savedLocal));
	}

	static (int, int, TeamType)[] Seats(LudoGame game) => game.teams.Select(t => (t.index, t.ludoColorIndex, t.playerType)).ToArray();

	[Fact]
	public void BetTiersPayByPlaceAndStepOnlyToKnownTiers()
	{
		Harness.FreshPrefs();
		BetTierData.data.Clear();
		// Each tier has an entry fee and, per player count, a list of coins by finishing place.
		// coinsFor(3, 2) reads place 2 of the three-player list, 175; a place past the list or an
		// unknown player count pays 0.
		BetTierData.load(JToken.Parse("{'0': {'entry': 100, '2': [180], '3': [200, 70], '4': [250, 100, 0]}, '1': {'entry': 250, '2': [450], '3': [500, 175], '4': [600, 250, 0]}}"));
		Assert.Equal(250u, BetTierData.dataFor(1).entryCoins());
		Assert.Equal(175u, BetTierData.dataFor(1).coinsFor(3, 2));
		Assert.Equal(0u, BetTierData.dataFor(0).coinsFor(2, 2));
		Assert.Equal(0u, BetTierData.dataFor(0).coinsFor(5, 1));

		// Stepping never leaves the known tiers: up from the last stays at 1, down from 0 stays at
		// 0.
		Assert.Equal(1, BetTierData.betTierIncrementing(0, 1));
		Assert.Equal(1, BetTierData.betTierIncrementing(1, 1));
		Assert.Equal(0, BetTierData.betTierIncrementing(0, -1));

		BetTierData.data.Clear();
		// With the table emptied, tryLoadData must find the tier data by itself.
		BetTierData.tryLoadData();
		Assert.True(BetTierData.hasData());
	}
}
