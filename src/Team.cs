/*
 * Holds one Ludo team: its four pawns, board color, UI panel, remaining chances and finishing
 * status. setup relies on Awake having found the board. It rotates the start marker, mirrors the
 * pawn home spots by index, binds a PlayerUI, spawns the pawns and then lets subclasses fill the
 * UI. Each turn, setTurnStart applies the higher-numbers boost, and rolled either auto-moves a
 * lone movable pawn, passes the turn or hands over to doMoves; computeMove supplies an automatic
 * choice. The game ends for the team through gameLogic when all pawns finish, and through the
 * board when chances run out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Team : MonoBehaviour
{
    /// <summary>
    /// Number of turn starts a higher-numbers boost lasts.
    /// </summary>
    public const int higherChanceCount = 5;
    public int index;
    public LudoColor color;
    public Pawn[] players = new Pawn[4];
    public Vector3[] initalPawnPositions = new Vector3[4];
    /// <summary>
    /// Decremented by removeChance only when gameLogic enables chances; at zero the board ends the
    /// game for this team.
    /// </summary>
    public int chances = 5;

    public Vector3 startPosition;
    /// <summary>
    /// Finishing place; stays -1 until updateStatus records Finished.
    /// </summary>
    public int position = -1;

    public TeamStatus status = TeamStatus.None;

    public int currentNum = -1;

    private int higherNumbersLeft = higherChanceCount;

    public bool higherNumbersActivated;

    [HideInInspector]
    public LudoBoard board;

    [HideInInspector]
    public PlayerUI playerUI;

    public TeamInfo teamInfo;

    void Awake()
    {
        board = FindObjectOfType<LudoBoard>();
    }

    public void setup(TeamInfo info)
    {
        teamInfo = info;
        index = info.index;
        color = LudoColors.ludoColors[info.ludoColorIndex];
        var angleOffset = Utils.angleOffset(index);

        Transform s = transform.Find("Start");
        // Rotates the Start marker about the board center by this team's angle offset, then stores
        // its local position.
        s.RotateAround(board.transform.position, Vector3.forward, angleOffset);
        startPosition = s.localPosition;

        for (var i = 0; i < initalPawnPositions.Length; i++)
        {
            var t = transform.Find("P" + (i + 1));
            var position = t.localPosition;
            // Mirrors the prefab home spots into this team's corner: index 0 keeps (x, y), 1 gives
            // (x, -y), 2 gives (-x, -y) and 3 gives (-x, y).
            position.x *= index <= 1 ? 1 : -1;
            position.y *= index == 1 || index == 2 ? -1 : 1;
            initalPawnPositions[i] = position;
        }

        // makeUI must come before setupUI, which writes to playerUI.
        makeUI();

        instantiatePawns(board.playerPrefab);

        setupUI();
    }

    protected virtual void setupUI()
    {
        playerUI.text.text = "";
    }

    public void instantiatePawns(Pawn playerPrefab)
    {
        for (var i = 0; i < initalPawnPositions.Length; i++)
        {
            var p = Instantiate(playerPrefab, Vector3.zero, playerPrefab.transform.rotation, transform);
            var v = initalPawnPositions[i];
            // playerZ places pawns in front of the board along the camera axis.
            v.z = Pawn.playerZ;
            p.transform.localPosition = v;
            p.index = i;
            p.setupAs(this);
            players[i] = p;
        }
    }

    public void makeUI()
    {
        // Two-team games other than local multiplayer use fixed slots, 0 for the human and 3 for
        // the other team, instead of the slot matching index.
        if (board.gameLogic.teams.Length == 2 && board.gameLogic.gameType != GameType.LocalMultiplayer)
        {
            if (teamInfo.playerType == TeamType.Human)
            {
                playerUI = board.gameUI.playerUIs[0];
            }
            else
            {
                playerUI = board.gameUI.playerUIs[3];
            }
        }
        else
        {
            playerUI = board.gameUI.playerUIs[index];
        }
        playerUI.gameObject.SetActive(true);
        playerUI.team = this;
        playerUI.setup();
    }

    void Update()
    {
    }

    public void resetAll()
    {
        for (int i = 0; i < players.Length; i++)
        {
            players[i].reset(false);
        }
    }

    public void setPositions(int[] arr)
    {
        // The team wins only if every pawn sits at maxSteps; arr needs one entry per pawn.
        var won = true;
        for (int i = 0; i < players.Length; i++)
        {
            players[i].setPosition(arr[i]);
            if (arr[i] != DirectionInstruction.maxSteps)
            {
                won = false;
            }
        }

        if (won)
        {
            board.gameLogic.gameEndedFor(this, board);
        }
    }

    public void activatehigherNumbers()
    {
        Debug.Log("higher chances activated for " + index);
        higherNumbersActivated = true;
        // Re-activation restarts the full count. The die shows the boost immediately only if this
        // team holds the current turn.
        higherNumbersLeft = higherChanceCount;
        if (board.current == index)
        {
            board.die.showhigherNumbers();
        }

        board.showHNActivated();
    }

    public void deactivatehigherNumbers()
    {
        higherNumbersActivated = false;
    }

    public void showMessage(string message)
    {
        // Messages over 50 characters are dropped, as is any message sent while a speech bubble is
        // already showing.
        if (message.Length > 50 || showingMessage()) return;
        playerUI.showMessage(message);
    }

    public bool showingMessage() => playerUI.speechBubble.activeSelf;

    public void pawnReachedEnd()
    {
        if (index == LudoBoard.heroIndex && board.gameLogic.gameType != GameType.LocalMultiplayer)
        {
            board.runPawnReachedHomeAnimation();
        }

        var ended = 0;
        foreach (var pawn in players)
        {
            if (pawn.hasReachedEnd()) ended++;
        }

        // The game ends for the team only when every pawn has reached the end; otherwise the team
        // gets a repeat turn.
        if (ended == players.Length)
        {
            this.board.gameLogic.gameEndedFor(this, board);
        }
        else
        {
            board.gameLogic.setRepeatTurn(index);
        }
    }

    public virtual void updateStatus(TeamStatus status)
    {
        // Finished is final and None is ignored. Any other status resets the pawns and labels the
        // panel as quit.
        if (this.status == TeamStatus.Finished) return;
        if (status == TeamStatus.None) return;
        this.status = status;
        foreach (var pawn in players) pawn.showEnd();
        if (status == TeamStatus.Finished)
        {
            // The place is the count that board.teamsEnded returns at this moment.
            var positionGoing = board.teamsEnded().Count;
            position = positionGoing;
            playerUI.setPositionText(positionGoing);
        }
        else
        {
            resetAll();
            playerUI.text.text = "[QUIT]";
        }
    }

    public void setPosition(int i)
    {
    }


    public virtual void rolled(int num)
    {
        currentNum = num;
        var movables = movablePawns(num);
        // Every immune pawn has its immunity reduced on each roll, whether or not a move follows.
        foreach (var p in players)
        {
            if (p.isImmune) p.reduceImmunity();
        }

        if (movables.Length > 0) board.startTimer();

        // A single movable pawn moves automatically, none passes the turn, and two or more go to
        // doMoves for a subclass to decide.
        if (movables.Length == 1)
        {
            Log("auto moving piece");
            movables[0].tryMove(num, true);
        }
        else if (movables.Length == 0)
        {
            Log("no viable move, moving on to next team");
            board.moveOnToNextTeam();
        }
        else
        {
            doMoves();
        }
    }

    protected virtual void doMoves()
    {
    }

    public void flipPawns()
    {
        foreach (var pawn in players)
        {
            pawn.setOrientation();
        }
    }

    public virtual void setTurnStart()
    {
        currentNum = -1;
        // Each turn start spends one of the higherChanceCount boosted turns; the turn start after
        // the fifth turns the boost off.
        if (higherNumbersActivated && higherNumbersLeft <= 0)
        {
            deactivatehigherNumbers();
        }
        if (higherNumbersActivated)
        {
            board.die.showhigherNumbers();
            higherNumbersLeft--;
        }
        else
        {
            board.die.hidehigherNumbers();
        }
    }

    public void setTurnOver()
    {
        currentNum = -1;
    }

    public Pawn[] movablePawns(int num)
    {
        var pawns = new List<Pawn>();
        foreach (var pawn in players)
        {
            if (pawn.canMove(num))
            {
                pawns.Add(pawn);
            }
        }

        return pawns.ToArray();
    }

    public int generateNumFromDie()
    {
        // Random.Range with ints excludes the upper bound, so the boosted die yields 4 to 6 and
        // the normal die 1 to 6.
        if (higherNumbersActivated) return Random.Range(3, 6) + 1;
        return Random.Range(0, 6) + 1;
    }

    protected IEnumerator rollDice()
    {
        // Waits 0.2 to 1 second before rolling. A team whose status changed during the wait passes
        // the turn instead.
        float randomTime = Random.Range(0.2f, 1f);
        yield return new WaitForSeconds(randomTime);
        if (status != TeamStatus.None)
        {
            board.moveOnToNextTeam();
            yield break;
        }

        board.tryRoll(generateNumFromDie());
    }

    protected void computeMove()
    {
        // First choice: move the first pawn whose landing step, if no farther than 50, holds a
        // rival pawn that is neither immune nor in a safe zone.
        var movablePawns = this.movablePawns(currentNum);
        foreach (var p in movablePawns)
        {
            if (p.path.totalSteps + currentNum <= 50)
            {
                var occupants = board.playersAtPosition(p.path.totalSteps + currentNum, index);
                foreach (var occupant in occupants)
                {
                    if (occupant.team.index != index && !occupant.isImmune && !occupant.path.isOnSafeZone())
                    {
                        p.tryMove(currentNum, true);
                        return;
                    }
                }
            }
        }

        if (currentNum == 6)
        {
            // On a six, Random.Range(0, 5) is non-zero four times in five. In that case a pawn
            // still at home, with totalSteps -1, is brought out.
            if (Random.Range(0, 5) != 0)
            {
                foreach (var p in movablePawns)
                {
                    if (p.path.totalSteps == -1)
                    {
                        p.tryMove(currentNum, true);
                        return;
                    }
                }
            }
        }

        // Otherwise the most advanced pawn moves. Ties keep the earliest pawn in the array because
        // the comparison is strict. This step needs at least one movable pawn.
        int max = 0;
        for (var m = 0; m < movablePawns.Length; m++)
        {
            if (movablePawns[m].path.totalSteps > movablePawns[max].path.totalSteps) max = m;
        }

        movablePawns[max].tryMove(currentNum, true);
    }

    public void removeChance()
    {
        if (!board.gameLogic.chancesEnabled()) return;
        chances--;
        refreshChances();
    }

    public void refreshChances()
    {
        // Does nothing unless chances are enabled. At zero or fewer chances, the board ends the
        // game for this team.
        if (!board.gameLogic.chancesEnabled()) return;
        playerUI.updateChances();
        if (chances <= 0)
        {
            this.board.gameEndedChances(this);
        }
    }

    protected void Log(string txt)
    {
        Debug.Log($"[{index}] {txt}");
    }

    public List<Pawn> playersAtPosition(int steps)
    {
        var pawns = new List<Pawn>();
        foreach (var pawn in players)
        {
            // Counts only pawns with active movement at exactly the given step count.
            if (pawn.isMovementActive() && pawn.path.totalSteps == steps)
            {
                pawns.Add(pawn);
            }
        }

        return pawns;
    }

    /// <summary>
    /// Tests an inclusive axis-aligned square whose half-width is radius, e.g. pos (1.5, 1) against
    /// rectPos (1, 1) passes because 1.5 ≤ 1.55.
    /// </summary>
    public static bool isInRange(Vector2 pos, Vector2 rectPos, float radius = 0.55f)
    {
        return pos.x >= rectPos.x - radius && pos.y >= rectPos.y - radius && pos.x <= rectPos.x + radius &&
               pos.y <= rectPos.y + radius;
    }
}
