/*
 * Computer-controlled team that names its panel COMPUTER, starts the rollDice coroutine at each
 * turn start and hands doMoves to computeMove.
 */
using UnityEngine;

public class CGTeam : Team {

	protected override void setupUI() {
			// setup ui
			playerUI.setName("COMPUTER", "A MACHINE");
			// The integer maximum is exclusive, so with 10 avatars this picks index 8 or 9.
			int avatarIndex = Random.Range(PPLoader.loader.avatarImages.Length - 2, PPLoader.loader.avatarImages.Length);
			playerUI.profilePicture.sprite = PPLoader.loader.avatarImages[avatarIndex];
		}

	void Update () {
	}

	public override void setTurnStart() {
		base.setTurnStart();

		StartCoroutine(rollDice());
	}

	protected override void doMoves() {
		computeMove();
	}
}
