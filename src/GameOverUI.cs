/*
 * Shows the end-of-match panel and offers a double-or-nothing rematch. Both public entry points
 * (the timeout path and the ranked-result path) finish in the private set, which decides whether
 * the challenge panel appears and fills in the win and loss totals. That call stores the opponent
 * uuid, colour and bet tier. challenge() later uses them to open a LudoGame with this object as
 * its delegate. The room callbacks then either load the game scene or clear the pending game so
 * the button can be pressed again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

public class GameOverUI : MonoBehaviour, MatchUpdateDelegate {
	public Text titleText;
	public Text descriptionText;
	public GameObject coinWinContainer;
	public GameObject spectateButton;
	public Text coinsText;
	public GameObject fireworksAnimation;
	public GameObject statusContainer;
	public Text winUpdateText;
	public Text lossUpdateText;
	public GameObject challengePanel;
	public Text buttonText;
	public Text entryText;

	/// <summary>
	/// Captured by the private set for a two-player online match and read only by challenge().
	/// </summary>
	string challengeUUID;
	int selectedColorIndex, betTier;
	/// <summary>
	/// Non-null once a challenge request has been sent, which makes further presses of the
	/// challenge button do nothing.
	/// </summary>
	LudoGame game;

	void Start(){
	}

	void Update () {
	
	}

	/// <summary>
	/// Timeout ending: hides spectating and coin rewards, then reuses the private set with the
	/// board's team count as the position limit.
	/// </summary>
	public void setChancesOver(PlayerInfo info, LudoBoard board){
		spectateButton.SetActive(false);
		gameObject.SetActive(true);
		titleText.text = "GAME OVER";
		descriptionText.text = "YOU TOOK TOO LONG";
		coinWinContainer.SetActive(false);
		set (info, board.teamList.Count, board);
	}

	public void set(int position, uint coinsWon, PlayerInfo info, LudoBoard board){
		gameObject.SetActive(true);
		int maxPos = board.teamList.Count;

		// Spectating is hidden when at most one team is still active.
		if (board.activeTeams ().Count <= 1) {
			spectateButton.SetActive(false);
		}

		if (board.gameLogic.gameType == GameType.LocalMultiplayer) {
			titleText.text = "GREAT GAME!";
			string team = board.localMultiplayerTeamName (board.teamsEnded () [0].index);
			descriptionText.text = team + " WON THE MATCH";

		} else {
			
			// A position equal to the team count means last place; for example, with 4 teams
			// position 4 shows "YOU LOST!" and positions 1–3 show congratulations.
			titleText.text = (position != maxPos) ? "CONGRATULATIONS!" : "YOU LOST!";
			if (position == maxPos) {
				// With more than two teams, the loser sees the finishing order from teamsEnded,
				// one "n. name" line per team, with no trailing newline after the last.
				if (maxPos > 2) {
					string standings = "";
					List<Team> endedTeams = board.teamsEnded ();
					for (int i = 0; i < endedTeams.Count; i++) {
						var tm = endedTeams [i];
						string name = tm.playerUI.playerName;
						standings += (i + 1) + ". " + name;
						if (i != endedTeams.Count - 1)
							standings += "\n";
					}
					descriptionText.text = standings;

				} else {
					descriptionText.text = "YOU WERE LAST";
				}
				SoundManager.manager.playSfx ("LooseGames");

			}else if(position == 1){
				descriptionText.text = "YOU WON!";
				SoundManager.manager.playSfx ("WinningGames");
				fireworksAnimation.SetActive(true);

			} else if (position == 2){
				descriptionText.text = "YOU CAME IN 2ND";

			} else if (position == 3){
				descriptionText.text = "YOU CAME IN 3RD";
			}
		}

		// coinsWon is unsigned, so this branch runs for any nonzero reward.
		if (coinsWon > 0) {
			SoundManager.manager.playSfx ("CoinSound");
			coinsText.text = "YOU'VE WON " + coinsWon + " COINS!";
			coinWinContainer.SetActive(true);

		} else {
			coinWinContainer.gameObject.SetActive(false);
		}

		set (info, maxPos, board);
	}

	void set(PlayerInfo info, int maxPos, LudoBoard board){
		// The rematch is offered only when the board had exactly two teams in an online game.
		if (maxPos == 2 && board.gameLogic.gameType == GameType.OnlineMultiplayer) {
			challengePanel.SetActive (true);
			LudoGame game = board.gameLogic;
			// The entry is twice the tier's entry coins, the same doubling LudoGame applies to
			// Challenge matches when the match starts.
			entryText.text = "ENTRY: " + (BetTierData.dataFor (game.betTier).entryCoins () * 2) + "~";

			var players = new List<string> (game.players.Keys);
			// The first key of game.players is taken as the player to challenge.
			buttonText.text = "CHALLENGE " + players [0].ToUpper () + " NOW FOR DOUBLE OR NOTHING!";

			this.challengeUUID = players [0];
			this.selectedColorIndex = game.selectedColorIndex;
			this.betTier = game.betTier;
		} else {
			challengePanel.SetActive (false);	
		}

		if (board.gameLogic.gameType != GameType.OnlineMultiplayer) {
			statusContainer.SetActive (false);
		}

		this.winUpdateText.text = info.wins + " WINS";
		this.lossUpdateText.text = info.losses + " LOSSES";
	}

	public void challenge(){
		if (this.game != null)
			return;

		// The second guard stops the request when the player cannot cover the doubled entry.
		if (!OnlineMultiplayerUI.coinsSufficient (BetTierData.dataFor (this.betTier).entryCoins () * 2))
			return;

		this.game = new LudoGame (this, selectedColorIndex);
		this.game.createRoom (true, this.betTier, this.challengeUUID);
	}

	/// <summary>
	/// Publishes the challenge game as LudoGame.currentGame before the game scene loads.
	/// </summary>
	public void roomStartedSuccessfully(){
		LudoGame.currentGame = game;
		SoundManager.manager.musicSound.Stop();
		SceneManager.LoadScene ("game");
	}

	public void roomStartedFailed(){
		// Clearing the game lets challenge() send a new request.
		this.game = null;
	}

	public void addedPlayer(PlayerInfo info){}
	public void lostPlayer(string uuid){}
	public void matchStarted(){}
}
