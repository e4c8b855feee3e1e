/*
 * Holds the state of a Ludo match and connects it to the room server. Each constructor builds the
 * team list for one setup: a saved singleplayer or local state, local players by colour, a human
 * against CG teams, or an online match that registers readData for "room" responses. In offline
 * games the turn, roll and end-of-game rules run here directly. In online games those calls become
 * room messages through sendMessage, and the server's replies come back through readData. readData
 * dispatches on "room_function" and updates the LudoBoard found in the scene. The online lifecycle
 * runs from makeMatch, createRoom or joinRoom, to room_started and new_player, to start_match,
 * where receivedMatchInfo rebuilds the teams. checkForDisconnect, attemptReconnect and a "sync"
 * request handle lost connections.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

//kind of a model class, keeps track of decisions

public struct TeamInfo {
	/// <summary>
	/// Empty for teams created without a uuid; online teams carry the server player uuid.
	/// </summary>
	public string uuid;
	public TeamType playerType;
	public int index;
	public int ludoColorIndex;

	public TeamInfo(TeamType playerType, int index, int ludoColorIndex){
		uuid = "";
		this.playerType = playerType;
		this.index = index;
		this.ludoColorIndex = ludoColorIndex;
	}

	public TeamInfo(string uuid, int index, int ludoColorIndex, TeamType teamType){
		this.uuid = uuid;
		this.index = index;
		this.ludoColorIndex = ludoColorIndex;
		this.playerType = teamType;
	}
}

public class LudoGame {

	public const int disabledChances = -1;
	public static LudoGame currentGame;
	public GameType gameType;
	public TeamInfo[] teams;
	public int startIndex;
	public float turnTime = -1;
	public int maxChances = disabledChances;
	public JObject gameState;
	public bool isPowerupsEnabled;
	public MatchUpdateDelegate matchDelegate;
	public int numberOfPlayers;
	public int selectedColorIndex;
	public int betTier;
	public OnlineMatchType matchType;
	public string roomUUID;
	public bool matchStarted;
	public bool didCreateRoom;
	public Dictionary<string, PlayerInfo> players = new Dictionary<string, PlayerInfo>();
	float lastReadTime = 0;
	public bool isRepeatTurn;
	bool reconnecting = false;

	/// <summary>
	/// "hero_piece" marks a singleplayer state. The array size subtracts it plus one more key, so
	/// the dictionary must hold exactly one key besides hero_piece and the "team_0".."team_3"
	/// entries. Each present slot i gets colour next(myColorIndex, i); in singleplayer only slot 0
	/// is Human.
	/// </summary>
	public LudoGame(JObject dict){
		
		int myColorIndex = 0;
		JToken playerToken;
		if (dict.TryGetValue("hero_piece", out playerToken)) {
			myColorIndex = playerToken.ToObject<int>();
			gameType = GameType.Singleplayer;
			this.teams = new TeamInfo[dict.Count - 2];
		} else {
			gameType = GameType.LocalMultiplayer;
			this.teams = new TeamInfo[dict.Count - 1];
		}

		int cnt = 0;
		for (int i = 0; i < 4; i++) {
			if (dict.TryGetValue("team_"+i, out playerToken)) {
				int colorIndex = DirectionInstruction.next(myColorIndex, i);

				if(this.gameType == GameType.Singleplayer)
					this.teams[cnt] = new TeamInfo((i == 0) ? TeamType.Human : TeamType.CG, i, colorIndex);
				else
					this.teams[cnt] = new TeamInfo(TeamType.Human, i, colorIndex);
				cnt++;
			}
		}

		gameState = dict;
	}

	/// <summary>
	/// Each team's board index equals its colour index, and the first colour starts.
	/// </summary>
	public LudoGame(int[] colorIndexes){
		this.gameType = GameType.LocalMultiplayer;
		this.startIndex = colorIndexes[0];
		this.teams = new TeamInfo[colorIndexes.Length];
		for (int i = 0; i < colorIndexes.Length; i++) {
			this.teams[i] = new TeamInfo(TeamType.Human, colorIndexes[i], colorIndexes[i]);
		}
	}

	/// <summary>
	/// A two-player game puts the CG opponent at slot 2. Other counts fill slots 1 to
	/// totalPlayers-1 in order, with colours stepped from the human's colour.
	/// </summary>
	public LudoGame(int totalPlayers, int colorIndex){
		 this.gameType = GameType.Singleplayer;
		this.startIndex = 0;
		TeamInfo human = new TeamInfo (TeamType.Human, 0, colorIndex);

		if (totalPlayers == 2) {
			var opponentT = new TeamInfo (TeamType.CG, 2, DirectionInstruction.next (colorIndex, 2));
			this.teams = new TeamInfo[]{ human, opponentT };
		} else {
			this.teams = new TeamInfo[totalPlayers];
			this.teams [0] = human;
			for (int i = 1; i < totalPlayers; i++) {
				this.teams [i] = new TeamInfo (TeamType.CG, i, DirectionInstruction.next (colorIndex, i));
			}
		}
	}

	/// <summary>
	/// Teams are left unset here; they are built from the server's start_match data in
	/// receivedMatchInfo.
	/// </summary>
	public LudoGame(MatchUpdateDelegate matchDelegate, int selectedColorIndex){
		this.selectedColorIndex = selectedColorIndex;
		this.gameType = GameType.OnlineMultiplayer;
		this.matchDelegate = matchDelegate;

		LBClient.universal.mapResponseFor("room", readData);
	}

	/// <summary>
	/// receivedMatchInfo sets the limit to 5 for online matches; the other constructors leave it at
	/// -1 (disabled).
	/// </summary>
	public bool chancesEnabled(){
		return maxChances != disabledChances;
	}

	public void requesthigherNumbers(Team team){
		// Only the local player's own team may request the powerup, and only once; offline teams have
		// no uuid, and the board hands in its hero team.
		if (team.higherNumbersActivated || (this.gameType == GameType.OnlineMultiplayer && team.teamInfo.uuid != PlayerInfo.myInfo.uuid))
			return;
		
		else if (this.gameType == GameType.OnlineMultiplayer) {
			// Online, the effect is applied when the server echoes "activate_higher_numbers" back
			// through readData.
			this.sendMessage("activate_higher_numbers", new Dictionary<string, object>());
		} else {
			team.activatehigherNumbers ();
			Debug.Log (team.index + " activated higher numbers");
		}
	}

	public void requestImmunity(Team team, int index){
		// Unlike higher numbers, there is no once-only check here.
		if (this.gameType == GameType.OnlineMultiplayer && team.teamInfo.uuid != PlayerInfo.myInfo.uuid)
			return;

		else if (this.gameType == GameType.OnlineMultiplayer) {
			var parameters = new Dictionary<string, object> ();
			parameters ["index"] = index;
			this.sendMessage ("activate_immunity", parameters);

		}else{

			team.players[index].becomeImmune();
			Debug.Log(team.index+" activated immunity");

		}
	}

	/// <summary>
	/// Online endings come from the server's "player_finished" message instead. Offline, the
	/// finishing position is one more than the number of teams already ended; for example, two
	/// ended teams give position 3.
	/// </summary>
	public virtual void gameEndedFor(Team team, LudoBoard board){
		if (this.gameType == GameType.OnlineMultiplayer)
			return;

		isRepeatTurn = false;
		uint coinsWon = 0;
		//winning team
		if (board.gameLogic.gameType == GameType.Singleplayer && team.index == LudoBoard.heroIndex && board.teamsEnded().Count == 0)
		{
			coinsWon = LudoBoard.coinsForSingleplayerGameWin;
			PlayerInfo.myInfo.coins += coinsWon;
			// A persisted count of won games against CG, stored in prefs.
			int games_won = Utils.prefs.get<int>("cg_games_won", 0);
			games_won++;
			Utils.prefs.set("cg_games_won", games_won);
			LBClient.universal.needsToUpdateUsage = false;
		}
		board.gameEndedFor(team, board.teamsEnded().Count + 1, coinsWon);
	}

	/// <summary>
	/// Offline moves are always allowed. Online, only the hero team's move is sent, and the pawn's
	/// real position arrives later through "move_pawn".
	/// </summary>
	public virtual bool movePawn(int steps, int index, Team team){
		if (this.gameType == GameType.OnlineMultiplayer) {
			if (team.index != LudoBoard.heroIndex)
				return false;

			var parameters = new Dictionary<string, object> ();
			parameters ["index"] = index;
			parameters ["steps"] = steps;
			this.sendMessage ("move_pawn", parameters);

			return true;
		}

		return true;
	}


	public virtual void didGenerateNum(Team team, int num){
		if (this.gameType == GameType.OnlineMultiplayer) {
			if(team.index == LudoBoard.heroIndex){
				var parameters = new Dictionary<string, object> ();
				parameters ["number"] = num;
				this.sendMessage ("rolled_die", parameters);
			}

		}else{

			// Offline, a 6 grants a repeat turn only when some pawn can move with it.
			Pawn[] pawns = team.movablePawns (num);
			if (num == 6 && pawns.Length != 0) {
				isRepeatTurn = true;
			}
		}
	}

	public virtual void getNextTeam(LudoBoard board){

		// Online turn order is set by the server through "set_current".
		if (this.gameType == GameType.OnlineMultiplayer)
			return;
		
		if (isRepeatTurn) {
			board.setCurrentTeam (board.current);
			isRepeatTurn = false;
			return;
		}

		// Steps through slots 0–3 with wraparound (current 3 goes to 0), skipping empty slots and
		// teams not Playing. It needs at least one Playing team to end the loop.
		int nextIndex = board.current;
		do{
			nextIndex ++;
			if (nextIndex >= 4) nextIndex = 0;
		} while (board.teamMap [nextIndex] == null || board.teamMap [nextIndex].status != TeamStatus.Playing);
		board.setCurrentTeam (nextIndex);
	}

	public void setRepeatTurn(int index){
		if (this.gameType == GameType.OnlineMultiplayer)
			return;

		// getNextTeam consumes this flag once and then clears it.
		this.isRepeatTurn = true;
	}

	public virtual void sendTextMessage(Team team, string text, int cost){
		if (this.gameType == GameType.OnlineMultiplayer) {
			var parameters = new Dictionary<string, object> ();
			parameters ["message"] = text;
			parameters ["cost"] = cost;


			this.sendMessage ("text_message", parameters);

		} else {
			// Offline text is shown directly on the team.
			team.SendMessage (text);
		}
	}

	//online match initiate
	public void makeMatch(int numberOfPlayers, int betTier){
		this.matchType = OnlineMatchType.Regular;
		this.numberOfPlayers = numberOfPlayers;
		this.betTier = betTier;
		var parameters = new Dictionary<string, object> ();
		parameters ["players"] = numberOfPlayers;
		parameters ["bettier"] = betTier;

		LBClient.universal.sendData ("make_match", parameters);
	}

	/// <summary>
	/// A challenge is a 2-player room; otherwise a friends room for 4 is created. challengedUUID is
	/// sent only when a non-empty uuid is given.
	/// </summary>
	public void createRoom(bool challenge, int betTier, string playerUUID = null){
		this.matchType = challenge ? OnlineMatchType.Challenge : OnlineMatchType.Friends;
		this.didCreateRoom = true;
		this.betTier = betTier;
		this.numberOfPlayers = challenge? 2 : 4;

		var parameters = new Dictionary<string, object> ();
		parameters["bettier"] = betTier;
		if(!String.IsNullOrEmpty(playerUUID)){
			parameters ["challengedUUID"] = playerUUID;
		}

		LBClient.universal.sendData(challenge ? "challenge" : "create_room", parameters);
	}

	public void requestStartMatch(){
		// No start request is sent while no other player has joined.
		if (this.players.Count == 0)
			return;
		this.sendMessage ("start_match", new Dictionary<string, object> ());
	}

	public void joinRoom(string roomUUID, bool challenge){
		this.matchType = challenge ? OnlineMatchType.Challenge : OnlineMatchType.Friends;
		var parameters = new Dictionary<string, object> ();
		parameters ["roomUUID"] = roomUUID;
		LBClient.universal.sendData ("join_room", parameters);
	}

	/// <summary>
	/// Room calls are sent on the roomUUID channel, so roomUUID must have been set by room_started
	/// or start_match first.
	/// </summary>
	public void sendMessage(string function, Dictionary<string, object> parameters){
		parameters ["room_function"] = function;
		LBClient.universal.sendData (roomUUID, parameters);
	}

	public void quit(){
		// Does nothing when no room was ever joined.
		if (String.IsNullOrEmpty (roomUUID))
			return;
		
		sendMessage ("quit", new Dictionary<string, object> ());

		var board = UnityEngine.Object.FindObjectOfType<LudoBoard> ();
		// A quit after the match started counts as a local loss unless the player's team already
		// finished.
		if (matchStarted && board.teamForUUID (PlayerInfo.myInfo.uuid).status != TeamStatus.Finished) {
			PlayerInfo.myInfo.losses++;
		}
	}

	public void receivedMatchInfo(JObject game){

		// maxChances is fixed at 5 for online play.
		this.gameType = (GameType)game["gametype"].ToObject<byte>();
		this.roomUUID = game["roomUUID"].ToObject<string>();
		this.turnTime = game["timeout"].ToObject<float>();
		this.maxChances = 5;

		Dictionary<string, int> gamePlayers = game["players"].ToObject<Dictionary<string,int>>();
		teams = new TeamInfo[gamePlayers.Count];

		int myTeamIndex = gamePlayers[PlayerInfo.myInfo.uuid];
		// up counts the forward steps from the local player's server index to 0; for example,
		// index 3 gives 1 and index 1 gives 3. Every server index is then shifted by up, which
		// gives this player a consistent local slot, and Human is chosen where the result equals
		// heroIndex.
		int up = 0;
		while (myTeamIndex != 0) {
			up++;
			myTeamIndex++;
			if(myTeamIndex >= 4) myTeamIndex = 0;
		}

		int cnt = 0;
		foreach (var team in gamePlayers) {
			int index = DirectionInstruction.next (team.Value, up);
			// startIndex becomes the local slot of the player the server numbered 0.
			if(team.Value == 0) this.startIndex = index;
			int color = DirectionInstruction.next (selectedColorIndex, index);
			TeamInfo tm = new TeamInfo (team.Key, index, color, index == LudoBoard.heroIndex ? TeamType.Human : TeamType.Remote);
			teams[cnt] = tm;
			cnt++;
		}
	}

	//READ
	public void readData(LBClientResult result, JObject paramsObj) {
		// Before the match starts, a failure means the room could not be opened; once it has
		// started, the player is offered a reconnect.
		if (result != LBClientResult.Success) {
			
			if (matchStarted) {
				attemptReconnect(result);
			} else {
				matchDelegate.roomStartedFailed ();
			}

			return;
		}

		if (reconnecting) {
			WorkingScreen.instance.hide();
		}

		string function = paramsObj.GetValue("room_function").ToObject<string>();
		LudoBoard board = UnityEngine.Object.FindObjectOfType<LudoBoard>();
		string readUUID = "";

		// Read by checkForDisconnect to detect silence from the server.
		lastReadTime = Time.time;

		switch (function) {

		case "room_started":
			this.roomUUID = paramsObj.GetValue("roomUUID").ToObject<string>();
			JToken[] playersArr = paramsObj.GetValue("players").ToObject<JToken[]>();
			foreach (JToken playerDict in playersArr) {
				PlayerInfo info = new PlayerInfo(playerDict);
				this.players[info.uuid] = info;
				Debug.Log("added player: " + info.uuid);
			}

			this.matchDelegate.roomStartedSuccessfully();
			// The delegate learns of the local player first, then of every player the server
			// listed.
			this.matchDelegate.addedPlayer(PlayerInfo.myInfo);

			foreach(var kp in players)
				this.matchDelegate.addedPlayer(kp.Value);

			break;

		case "new_player":
			PlayerInfo newPlayer = new PlayerInfo(paramsObj.GetValue("player"));
			this.players[newPlayer.uuid] = newPlayer;
			Debug.Log("added player: " + newPlayer.uuid);

			this.matchDelegate.addedPlayer(newPlayer);
			break;

		case "start_match":
			Debug.Log("starting match");
			LBClient.universal.setCustomErrorHandles(LBClientResult.TimeoutError, LBClientResult.ConnectFailed, LBClientResult.SendError);
			// The entry fee is deducted here; for example, a tier with 100 entry coins costs 200
			// in a Challenge.
			uint coins = BetTierData.dataFor(this.betTier).entryCoins();
			if(this.matchType == OnlineMatchType.Challenge) coins *= 2;
			PlayerInfo.myInfo.coins -= coins;
			GAnalytics.coinSubAnalytics((int)coins, "GameCost", null);

			receivedMatchInfo(paramsObj.GetValue("game").ToObject<JObject>());

			this.matchStarted = true;
			this.matchDelegate.matchStarted();
			break;

		case "rolled_die":
			readUUID = paramsObj.GetValue("uuid").ToObject<string>();
			Team turnTeam = board.teamForUUID(readUUID);
			// The server's roll also moves the turn to the roller if the board disagrees.
			if(turnTeam.index != board.current){
				board.setCurrentTeam(turnTeam.index);
			}
			
			// The local player's own roll was already shown locally, so it ends the whole method
			// without rolling again.
			if(readUUID == PlayerInfo.myInfo.uuid) return;

			int rollNum = paramsObj.GetValue("number").ToObject<int>();
			board.roll(rollNum);

			break;

		case "set_current":
			AnimationController.controller.completeAll();

			readUUID = paramsObj.GetValue("uuid").ToObject<string>();
			Team team = board.teamForUUID(readUUID);
			board.setCurrentTeam(team.index);
			break;

		case "move_pawn":
			readUUID = paramsObj.GetValue("uuid").ToObject<string>();
			int index = paramsObj.GetValue("index").ToObject<int>();
			int totalSteps = paramsObj.GetValue("total_steps").ToObject<int>();

			Team pawnTeam = board.teamForUUID(readUUID);
			int currSteps = pawnTeam.players[index].path.totalSteps;

			// For the local player's own move, the board is corrected only when the server's step
			// count differs.
			if (readUUID == PlayerInfo.myInfo.uuid) {
				if (currSteps != totalSteps) {
					AnimationController.controller.completeAll();
					pawnTeam.players [index].setPosition (totalSteps);
					break;
				} else break;
			}

			int stepsToMove = totalSteps - currSteps;
			if (stepsToMove > 0) {
				// totalSteps 0 from -1 is a pawn leaving its base, animated as a move of 6 rather
				// than the difference of 1; any non-positive difference snaps the pawn into place.
				if(totalSteps == 0 && currSteps == -1)
					pawnTeam.players [index].move (6, true);
				else
				pawnTeam.players [index].move (stepsToMove, true);
			} else {
				AnimationController.controller.completeAll();
				pawnTeam.players [index].setPosition (totalSteps);
			}

			break;

		case "activate_higher_numbers":
			readUUID = paramsObj.GetValue("uuid").ToObject<string>();
			Team targetTeam = board.teamForUUID(readUUID);
			targetTeam.activatehigherNumbers();
			break;

		case "activate_immunity":
			readUUID = paramsObj.GetValue("uuid").ToObject<string>();
			int pawnIndex = paramsObj.GetValue("index").ToObject<int>();
			Team targTeam = board.teamForUUID(readUUID);
			targTeam.players[pawnIndex].becomeImmune();
			break;


		case "disconnected":
		case "quit":
			readUUID = paramsObj.GetValue("player").ToObject<string>();
			if (readUUID == PlayerInfo.myInfo.uuid)
				return;

			// After the start, a leaving player's team is marked Quit; in the lobby the player is
			// removed and the delegate is told.
			if (this.matchStarted) {
				Team quitter = board.teamForUUID (readUUID);
				quitter.updateStatus (TeamStatus.Quit);
				board.refresh();

			} else {
				if(players.ContainsKey(readUUID)){
					players.Remove(readUUID);
				}

				this.matchDelegate.lostPlayer(readUUID);
			}
			break;

		case "text_message":
			readUUID = paramsObj.GetValue("uuid").ToObject<string>();
			string message = paramsObj.GetValue("message").ToObject<string>();
			Team msgTeam = board.teamForUUID(readUUID);
			msgTeam.showMessage(message);
			break;

		case "chance_refresh":
			readUUID = paramsObj.GetValue("uuid").ToObject<string>();
			int chances = paramsObj.GetValue("chances").ToObject<int>();
			Team chTeam = board.teamForUUID(readUUID);
			chTeam.chances = chances;
			chTeam.refreshChances();
			break;

		case "player_finished":
			readUUID = paramsObj.GetValue("uuid").ToObject<string>();
			int position = paramsObj.GetValue("position").ToObject<int>();
			uint coinsWon = paramsObj.GetValue("coins").ToObject<uint>();
			Team posTeam = board.teamForUUID(readUUID);

			if (posTeam.teamInfo.uuid == PlayerInfo.myInfo.uuid) {
				// Only the local player's result changes the local stats: zero coins counts as a
				// loss, any reward as a win.
				if (coinsWon == 0) {
					PlayerInfo.myInfo.losses++;
				} else if (coinsWon > 0) {
					PlayerInfo.myInfo.wins++;
					PlayerInfo.myInfo.coins += coinsWon;
					PlayerInfo.myInfo.coinsWon += coinsWon;

					GAnalytics.coinAddAnalytics((int)coinsWon, "Win", null);
				}
			}

			board.gameEndedFor(posTeam, position, coinsWon);

			break;

		case "challenge_reject":
			string fromUUID = paramsObj.GetValue("from_uuid").ToObject<string>();
			// A refused challenge leaves the room and returns to the menu after the alert.
			quit();
			OnAlertButtonPressed goBack = delegate (){
				UnityEngine.SceneManagement.SceneManager.LoadScene("menu");
			};
			AlertPopup.showErrorAlert("SORRY!", fromUUID + " cannot take challenges right now!", goBack);
			break;

		case "sync":
			Debug.Log("syncing state with server");
			// The server's reply to the "sync" request that reconnect() sends.
			board.syncState(paramsObj);
			break;

		default:
			Debug.Log("no functions match");
			break;
		}
	}

	public void checkForDisconnect(){
		// Fires after 1.5 turn times without a read; for example, a 20-second turn gives 30
		// seconds. Resetting lastReadTime to 0 stops it firing again until the next read arrives.
		if (this.lastReadTime > 0 && Time.time - this.lastReadTime > this.turnTime * 1.5f) {
			Debug.Log("timeout detected");
			this.lastReadTime = 0;
			attemptReconnect(LBClientResult.TimeoutError);
		}
	}

	/// <summary>
	/// Closes the client and asks the player what to do. Reconnect retries the connection, and if
	/// that fails this method runs again; otherwise it requests a sync. Quit reconnects and leaves
	/// through GameUI.
	/// </summary>
	public void attemptReconnect(LBClientResult result){
		LBClient.universal.close();
		reconnecting = true;

		var buttonNames = new List<string>();
		buttonNames.Add("Reconnect");
		buttonNames.Add("Quit");
		var buttonActions = new List<OnAlertButtonPressed>();
		buttonActions.Add(delegate() {
			WorkingScreen.instance.show("RECONNECTING...");
			LBClient.universal.connect(false);
			if(!LBClient.universal.isConnected)
				attemptReconnect(LBClientResult.ConnectFailed);
			else reconnect();
		});
		buttonActions.Add(delegate() {
			LBClient.universal.connect(false);
			GameObject.FindObjectOfType<GameUI>().leave();
		});
		AlertPopup.showAlertV("DISCONNECTED", LBClient.universal.textForError(result, ""), buttonNames, buttonActions);
	}

	void reconnect(){
		sendMessage("sync", new Dictionary<string, object>());
	}

	/// <summary>
	/// A friends room always counts. Otherwise the match qualifies only when there is at most one
	/// other player and that player is in BuddiesUI.userBuddies; with no players it returns true.
	/// </summary>
	public bool isBuddyMatch(){
		if (this.matchType == OnlineMatchType.Friends)
			return true;

		if (this.players.Count > 1)
			return false;

		foreach (var kp in this.players) {
			bool foundBuddy = false;
			foreach (var buddy in BuddiesUI.userBuddies) {
				if (buddy.uuid == kp.Value.uuid) {
					foundBuddy = true;
					break;
				}
			}

			if (!foundBuddy)
				return false;
		}

		return true;
	}
}
