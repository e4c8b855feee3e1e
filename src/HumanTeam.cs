/*
 * Team subclass for the person on this device. It sets the panel's name and picture by game type.
 * Each frame it turns the first touch or a Fire1 press into a physics raycast that rolls the die
 * or moves a tapped pawn of this team. While GameUI.selectingImmunity is set, it instead raycasts
 * the UI layer for one of its pawns and passes it to finishImmunity. With
 * LBClient.universal.autoPilotHumanTeam on, turns are played by rollDice and computeMove.
 */
using UnityEngine;

public class HumanTeam : Team
{
    protected override void setupUI()
    {
        if (board.gameLogic.gameType == GameType.OnlineMultiplayer
			|| board.gameLogic.gameType == GameType.Singleplayer)
		{
			PlayerInfo info = PlayerInfo.myInfo;
			if (info != null) {
				info.setPicture(playerUI.profilePicture);
				playerUI.setName(info.uuid, info.rank.name() + "\n🏆 " + info.leaderboardPosition);
			} else {
				playerUI.setName("ME", "");
			}
        }
        else if (board.gameLogic.gameType == GameType.LocalMultiplayer)
        {
            playerUI.setName(board.localMultiplayerTeamName(index), "");
            // Integer Random.Range excludes its maximum, so the last two avatar images are never
            // chosen. With 10 images the index is 0 to 7.
            playerUI.profilePicture.sprite = PPLoader.loader.avatarImages[Random.Range(0, PPLoader.loader.avatarImages.Length - 2)];
        }
    }

    void Update()
    {
        // Touches are read on every frame a finger is down, unlike the mouse, which fires only on
        // press.
        if (Input.touches.Length > 0)
        {
            raycast(Input.touches[0].position);
        }
        else if (Input.GetButtonDown("Fire1"))
        {
            raycast(Input.mousePosition);
        }
    }

    private void raycast(Vector2 point)
    {
        if (board.gameUI.selectingImmunity)
        {
            raycastForImmunity(point);
            return;
        }
        else
        {
            // Outside immunity mode, only the current team acts, and only while it is still
            // playing.
            if (board.current != index) return;
            if (status != TeamStatus.Playing) return;
        }

        RaycastHit hit;
        if (Physics.Raycast(Camera.main.ScreenPointToRay(point), out hit))
        {
            if (hit.transform.GetComponent<Die>() != null)
            {
                board.tryRoll(generateNumFromDie());
            }
            else
            {
                // Pawn taps are ignored unless the board is waiting for a move and its timer is
                // running.
                if (!board.isWaitingForTeamForMove() || !board.isTiming()) return;

                Pawn pawn = hit.transform.GetComponent<Pawn>();
                if (pawn != null && pawn.team.index == index && pawn.canMove(currentNum))
                {
                    pawn.tryMove(currentNum, true);
                }
            }
        }
    }

    private void raycastForImmunity(Vector2 point)
    {
        RaycastHit hit;
        // Only colliders on the UI layer within 50 units count for immunity picks.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(point), out hit, 50f, 1 << LayerMask.NameToLayer("UI")))
        {
            Pawn pawn = hit.transform.GetComponent<Pawn>();
            if (pawn != null && pawn.team.index == index && !pawn.hasReachedEnd() && pawn.isMovementActive())
            {
                board.gameUI.finishImmunity(pawn.index);
            }
        }
    }

    public override void setTurnStart()
    {
        base.setTurnStart();

		if (LBClient.universal.autoPilotHumanTeam)
        {
            StartCoroutine(rollDice());
        }
    }

    protected override void doMoves()
    {
        if (LBClient.universal.autoPilotHumanTeam)
			computeMove();
    }
}
