/*
 * Runs one Ludo match in the scene. It builds a Team component for each player from a cloned
 * template and tracks whose turn it is in current. Each turn goes from the roll to the die
 * callback, then a pawn move, then moveOnToNextTeam, which asks gameLogic for the next team and
 * comes back through setCurrentTeam. One turn timer is kept as a start time, with -1 meaning
 * stopped, and Update stops it once the turn time has run out. Finishing and quitting change team
 * statuses, and the match ends when one playing team is left.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class LudoBoard : MonoBehaviour, DieDelegate {

    /// <summary>
    /// Team index of the local player; powerup requests, result screens and the board rotation all
    /// key on it.
    /// </summary>
    public const int heroIndex = 0;

    public const String localMultiplayerGameKey = "lm_game";  
	public const String singleplayerGameKey = "sp_game";
    public const uint coinsForSingleplayerGameWin = 250;
	
   [HideInInspector]
    public List<Team> teamList = new List<Team>();
    
    /// <summary>
    /// Indexed by team index, so a slot stays null when no team of that index was made; teamList
    /// holds the same components in creation order.
    /// </summary>
    [HideInInspector]
    public Team[] teamMap = new Team[4];

    //current team index
    public int current;

    //temeplate Player
    public Pawn playerPrefab;
    public GameObject higherNumberActivationPrefab;
    public GameObject immunityActivationPrefab;


    //the game has ended
    public bool gameEnded;
    
    public LudoGame gameLogic;
    [HideInInspector]
    public GameUI gameUI; //the UI

    [HideInInspector]
    public Die die; //the die

    /// <summary>
    /// Time.time when the turn timer started, or -1 while it is stopped; see isTiming.
    /// </summary>
    float timeAtTimerStart;

    GameObject confetti;

    /// <summary>
    /// Die and GameUI must already exist in the scene. With no pending game it logs and stops,
    /// leaving the board unset. Online games are not started here; the "room" response is mapped to
    /// gameLogic.readData instead.
    /// </summary>
    void Start() {
        die = FindObjectOfType<Die>();
        gameUI = FindObjectOfType<GameUI>();

        die.Delegate = this;
		
        confetti = transform.Find("ConfettiBlast").gameObject;
		
        gameLogic = LudoGame.currentGame;
        if (gameLogic == null) {
            Debug.Log("game setup null!");
            return;

        }
		
        //resetting gameLogic may not be appropriate, but it is safe for the current game architecture
        LudoGame.currentGame = null;
        
        if (gameLogic.gameType == GameType.OnlineMultiplayer) {
            LBClient.universal.mapResponseFor("room", gameLogic.readData);
        } else {
            startGame();
        }
    }

    IEnumerator showGameEnd() 
    {
		yield return new WaitForSeconds (5);
    }
    
    //start a LUDO game based on user preferences and settings
    public void startGame() {
		
        // Surround mode is only honoured for local multiplayer, whatever the setting says.
        gameUI.surroundMode = gameLogic.gameType == GameType.LocalMultiplayer && SettingsHandler.surroundMode;
        gameUI.placeUI(); //place the ui based on if we are in surround mode or not.
        if (gameLogic.gameType == GameType.OnlineMultiplayer) {
            gameUI.makeMessageUIs();
        }
        if (gameLogic.gameType == GameType.LocalMultiplayer) {
            gameUI.powerupsButton.SetActive(false);
        }
        if (gameLogic.gameType == GameType.Singleplayer || gameLogic.gameType == GameType.LocalMultiplayer) { 
            UniAds.shared.showAd("banner", AdShowParameters.TopBanner);
            if (UniAds.shared.interstitialGameShow) {
                UniAds.shared.showAd("interstitial", AdShowParameters.None);
            }
            // Flipping the flag after each single-player or local game makes the interstitial show
            // at every other game start.
            UniAds.shared.interstitialGameShow = !UniAds.shared.interstitialGameShow;
        }
        // Every team, Team0 included, is a fresh clone of this template, and the template is
        // destroyed once all clones exist, so makeTeam cannot be called after this loop.
        GameObject t = transform.Find("Team0").gameObject; //team code to be cloned for setup of Teams

        //set idle timer durations for every team and setup their ui accordingly
        foreach (var it in gameLogic.teams) {

            if (it.index == LudoBoard.heroIndex) {
                transform.Find("BoardBG").eulerAngles = new Vector3(0f, 0f, -Utils.angleOffset(it.ludoColorIndex));
            }
            makeTeam(it, t);
        }
        Destroy(t);

        // loadState may overwrite this with the saved current index.
        current = gameLogic.startIndex;

        if (gameLogic.gameState != null) {
            loadState();
        }

        setTurnStart();
        gameUI.refreshGameInfoText();
    }

    //make a team from the cloned template
    void makeTeam(TeamInfo teamInfo, GameObject t) {
        // The clone keeps the template's parent, and the parameter is reused to hold the clone.
        t = Instantiate(t, t.transform.parent);
        t.name = "Team" + teamInfo.index;

        Team teamComponent;
        switch (teamInfo.playerType) {
            case TeamType.Human:
                teamComponent = t.AddComponent<HumanTeam>();
                break;
            case TeamType.CG:
                teamComponent = t.AddComponent<CGTeam>();
                break;
            case TeamType.Remote:
                teamComponent = t.AddComponent<RemoteTeam>();
                break;
            // An unknown player type leaves the teamMap slot null and keeps the team out of
            // teamList.
            default:
                //ERROR
                return;
        }
        teamMap[teamInfo.index] = teamComponent;
        teamList.Add(teamComponent);
        teamComponent.setup(teamInfo);

    }

    void Update() {
        if(gameEnded) return;
        if (gameLogic != null && gameLogic.gameType == GameType.OnlineMultiplayer && gameLogic.matchStarted) {
            gameLogic.checkForDisconnect();
        }

        
        // timeLeftProgress returns -1 once the timer is stopped, so this fires once per expiry.
        // With a 30 second turn, 30 seconds elapsed gives progress 1 and the timer stops.
        if (timeLeftProgress() >= 1) {
            Debug.Log("time over for " + current);
            stopTimer();
        }
    }

    public void runPawnReachedHomeAnimation() {
        StartCoroutine(pawnReachedHome());
    }

    IEnumerator pawnReachedHome() {
        confetti.SetActive(true);
        yield return new WaitForSeconds(3);
        confetti.SetActive(false);
    }

    /// <summary>
    /// currentNum above zero means the current team holds a rolled number it has not used yet.
    /// </summary>
    public bool isWaitingForTeamForMove() { return teamMap[current] != null && teamMap[current].currentNum > 0;  }

    /// <summary>
    /// Returns silently when the player's coins are below the powerup cost; requestImmunity has the
    /// same guard.
    /// </summary>
    public void requesthigherNumbers() {
        if (PlayerInfo.myInfo.coins < LBClient.hnPowerupCost)
            return;

        Team hero = teamMap[heroIndex];
        gameLogic.requesthigherNumbers(hero);
    }

    public bool canHeroBeImmune() {
        foreach (Pawn player in teamMap[heroIndex].players) {
            if (player.canBeImmune()) {
                return true;
            }
        }
        return false;
    }

    public void requestImmunity(int index) {
        if (PlayerInfo.myInfo.coins < LBClient.immunityPowerupCost)
            return;

        Team hero = teamMap[heroIndex];
        gameLogic.requestImmunity(hero, index);
    }

    public void showHNActivated() {
        Instantiate(higherNumberActivationPrefab, die.transform.position, higherNumberActivationPrefab.transform.rotation);
    }

    public void showIMActivated(Vector3 pos) {
        Instantiate(immunityActivationPrefab, pos, higherNumberActivationPrefab.transform.rotation);
    }

    public bool ishigherNumbersActive() {
        return teamMap[current].higherNumbersActivated;
    }

    public bool canPurchaseHN() {
        return (PlayerInfo.myInfo.coins >= LBClient.hnPowerupCost);
    }

    public bool canPurchaseIM() {
        return (PlayerInfo.myInfo.coins >= LBClient.immunityPowerupCost);
    }

    /// <summary>
    /// Called when a team runs out of chances. The team becomes Quit, and if only one playing team
    /// is left, that team is marked Finished and the match ends. When the quitting team is the
    /// hero, a loss is counted and the win streak is reset.
    /// </summary>
    public void gameEndedChances(Team team) {
        team.updateStatus(TeamStatus.Quit);
        List<Team> teams = activeTeams();
        if (teams.Count == 1) {
            teams[0].updateStatus(TeamStatus.Finished);
            Debug.Log("game ended");
            gameEnded = true;
        }
        
        if (team.index == heroIndex) {
            RateUs.winCounter = 0;
            PlayerInfo.myInfo.losses++;
            gameUI.showGameEndedOnChancesEnd();
        }
    }

    /// <summary>
    /// Marks the team finished, then refresh decides whether the match is over. Only the hero's
    /// result is shown here, and not in local multiplayer, where refresh shows the end screen. A
    /// first place extends the win streak; any other place resets it.
    /// </summary>
    public void gameEndedFor(Team team, int position, uint coinsRecieved) {
        team.updateStatus(TeamStatus.Finished);
        gameUI.refreshGameInfoText();
        refresh();
        if (gameLogic.gameType != GameType.LocalMultiplayer && team.index == heroIndex ) {
            if (position == 1) RateUs.winCounter++;
            else RateUs.winCounter = 0;
            
            gameUI.showGameEnded(position, coinsRecieved);
        }
    }

   
    public void refresh() {

        List<Team> active = activeTeams();

        // The last playing team takes the last place. With four teams and three already finished,
        // it is marked finished too and showGameEnded gets 4, since teamsEnded now counts it.
        if (active.Count == 1) {

		active[0].updateStatus(TeamStatus.Finished);

            Debug.Log("game ended");
            gameEnded = true;
            if (active[0].index == heroIndex || gameLogic.gameType == GameType.LocalMultiplayer) {
                gameUI.showGameEnded(teamsEnded().Count, 0);
            }
        }
    }

    public string localMultiplayerTeamName(int index) {
        return "PLAYER " + (index+1);
    }
    
    //generate a number for a team, and roll the die accordingly
    public void tryRoll(int num) {
        // Ignored while a rolled number waits for a move, after the match ends, or while the die
        // spins. gameLogic learns the number before the die animates it.
        if (isWaitingForTeamForMove() || gameEnded || die.animating) return;
        gameLogic.didGenerateNum( teamMap[current], num);

        roll(num);
    }


    //roll the die
    public void roll(int num) {
		
	SoundManager.manager.playSfx ("DiceSound");
	
	// The timer stops so the turn cannot expire during the roll animation.
	stopTimer();
        die.roll(num);
    }

    // tell team that die has stopped rolling
    public void didRoll(int num) {
        // Die callback: hands the final number to the team whose turn it is.
        teamMap[current].rolled(num);
    }

    // go to next team
    public void moveOnToNextTeam() {
        if (gameEnded) return;
        gameLogic.getNextTeam(this);
    }

    //set the current team governing the board
    public void setCurrentTeam(int teamIndex) {
        // A repeat turn skips setTurnOver but still runs setTurnStart, which restarts the timer.
        if (current == teamIndex) {
            Debug.Log("repeat turn for " + current);
        } else {
            die.screwAnimating();
            setTurnOver();

            current = teamIndex;
        }

        setTurnStart();
    }

    //set the turn start for current team
    public void setTurnStart() {
        teamMap[current].setTurnStart();  //notify current team that its turn has started
        die.changeColor(teamMap[current].color.dieColor); //change the die color

        startTimer();

        gameUI.positionDice(current);

        // In surround mode isFlipped depends on current, so every pawn is reoriented at each turn
        // change.
        if (gameUI.surroundMode) {
            // setOrientation starts from where a pawn stands: running animations (a captured pawn's
            // flight home, a shared square's layout) finish first.
            AnimationController.controller.completeAll();
            foreach (Team team in teamList) {

                team.flipPawns();
            }
        }
    }

    public void setTurnOver() {
        teamMap[current].setTurnOver();
        stopTimer();
    }

    public Team teamForUUID(string uuid) {
        foreach(Team team in teamList) {
            if(team.teamInfo.uuid == uuid) {
                return team;
            }
        }
        return null;
    }

   	
	//return pawns at the particular number from all the teams
    public List<Pawn> playersAtPosition(int steps, int fromIndex) {
        
		List<Pawn> players = new List<Pawn>();
        foreach (Team other in teamList) {
            // steps is counted from fromIndex's start. convert gives the same square in the other
            // team's count, or -1 when that team cannot stand there, such as a home column. The
            // asking team is included, so the result also contains the asking pawn.
            int stepsInOtherTeam = DirectionInstruction.convert(steps, fromIndex, other.index);
            if (stepsInOtherTeam >= 0) {
                players.AddRange(other.playersAtPosition(stepsInOtherTeam));
            }
        }
        return players;
    }

    //check if the current action is being timed
    public bool isTiming() { return timeAtTimerStart > -1;  }

    //start the timer for current action
    public void startTimer() { timeAtTimerStart = Time.time; }

    //stop the timer
    public void stopTimer() { timeAtTimerStart = -1;  }

    //defines when can we skip the current player
    public float timeLeftProgress() {
        // Returns 0 when there is no game or a negative turn time switches timing off, and -1
        // while the timer is stopped. Otherwise it is elapsed time over turn time: 15 seconds into
        // a 30 second turn gives 0.5.
        if (gameLogic == null || gameLogic.turnTime < 0) return 0;
        if (!isTiming()) return -1;

        return (Time.time - timeAtTimerStart) / gameLogic.turnTime;
    }
    

    //returns active teams
    public List<Team> activeTeams() {
        List<Team> teams = new List<Team>();
        foreach (Team t in teamList) {
            if (t.status == TeamStatus.Playing) {
                teams.Add(t);
            }
        }
        return teams;
    }

    //returns teams which have ended
    public List<Team> teamsEnded() {
        List<Team> teams = new List<Team>();
        foreach (Team t in teamList) {

            if (t.status == TeamStatus.Finished) {
                teams.Add(t);
            }
        }
        //order by finishing position
        return teams.OrderBy<Team, int>(o => o.position).ToList();
    }

    public bool isFlipped() {
        // Teams 1 and 2 see the board upside down, but only in surround mode.
        return (current == 1 || current == 2) && gameUI.surroundMode;
    }

    /// <summary>
    /// Reads the format written by currentState: "current", plus one "team_&lt;index&gt;" array of
    /// pawn step counts per team; null teamMap slots are skipped.
    /// </summary>
    public void loadState() {
        JObject jsonObject = gameLogic.gameState;
        current = jsonObject.GetValue("current").ToObject<int>();
        foreach (Team team in teamMap) {
            if (team == null) continue;
            int[] pos = jsonObject.GetValue("team_" + team.index).ToObject<int[]>();
            team.setPositions(pos);
        }
    }

    //synchronize the state based upon a JSON object
    public void syncState(JObject json) {
        // Online state is keyed by team uuid instead. Each array holds one step count per pawn,
        // then the team's chances as its last element.
        bool changed = false;
        string currentUUID = json.GetValue("current").ToObject<string>();
        // Keeps the present team when no team matches the received uuid.
        int currentRecieved = current;

        foreach (Team team in teamList) {
            int[] pos = json.GetValue(team.teamInfo.uuid).ToObject<int[]>();

            for (int i = 0; i < team.players.Length; i++) {
                Pawn player = team.players[i];

                if (player.path.totalSteps != pos[i]) {
                    if (!changed) {
                        // Running animations are completed once, before the first correction, so
                        // none of them can move a pawn after it is reset.
                        AnimationController.controller.completeAll();
                        Debug.Log("pawn positions do not match up, syncing...");
                        changed = true;
                    }
                    player.path.reset();
                    player.setPosition(pos[i]);
                }
            }

            team.chances = pos[pos.Length - 1];
            team.refreshChances();
            if (team.teamInfo.uuid == currentUUID) {
                currentRecieved = team.index;
            }
        }

        // Runs even when no pawn changed, so the turn handoff and the timer restart happen on
        // every sync.
        setCurrentTeam(currentRecieved);
    }

    //saves the current state for singleplayer and local game
    public void saveState() {
        // Only single-player and local multiplayer games are saved; other game types return
        // without writing.
        string gameKey = "";
        if (gameLogic.gameType == GameType.LocalMultiplayer) {
            gameKey = localMultiplayerGameKey;
        }
		else if(gameLogic.gameType == GameType.Singleplayer) { 
			gameKey = singleplayerGameKey;	
		} else {
            return;
        }

        JObject json = currentState();
        Utils.prefs.set(gameKey, json);
        Utils.prefs.flushInBG();

        Debug.Log("game state saved");
    }


    //return a dictionary for the current state
    public JObject currentState() {
        JObject json = new JObject();
        // The hero's colour is stored except in local multiplayer, where no team is the hero.
        if (gameLogic.gameType != GameType.LocalMultiplayer) {
            json["hero_piece"] = teamMap[heroIndex].color.index;
        }
        json["current"] = current;
        foreach (Team team in teamList) {
            // Fixed at four entries: a team with fewer pawns leaves the rest at 0, and -1 marks a
            // pawn still at home.
            int[] pos = new int[4];
            for (int i = 0; i < team.players.Length; i++) {
                pos[i] = team.players[i].path.totalSteps;
            }
            json["team_" + team.index] = new JArray(pos);
        }
        return json;
    }
}
