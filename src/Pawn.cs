/*
 * Moves one pawn along its team's PiecePath and keeps its sprite in step. A move either brings a
 * home pawn onto the start square on a 6, or queues one movement animation per path segment. The
 * last animation targets completed, which resolves captures, lays out shared squares and passes
 * the turn on through the board. Pawns sharing a square are shrunk into a grid around their saved
 * unshrunk position, and rescale restores them. Immunity counts down in chances and blocks
 * capture.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pawn : MonoBehaviour, AnimationCompletion {
    
    /// <summary>
    /// Number of chances granted by becomeImmune; each reduceImmunity call removes one.
    /// </summary>
    public const int immunityChanceCount = 5;
    
    [HideInInspector]
    public Team team;

    [HideInInspector]
    public int immunityChances = 0;     //how many more chances the piece is immune for

    [HideInInspector]
    public int index;

	public SpriteRenderer spriteRenderer;
    public SpriteRenderer shieldRenderer;
    public SpriteRenderer glowRenderer;

    public float speed = 8;              //animation speed for movement

    public PiecePath path;              //the piece path



    /// <summary>
    /// Position before shrinking. shrink offsets from it and rescale returns to it, so it only
    /// holds meaning while hasShrunk is true.
    /// </summary>
    Vector3 originalPosition;
    bool hasShrunk = false;             //if all of the players at the destination are atleast 2
    
	Color myColor;
	Color myColorDarkened;	

	Color shieldColor0;
	Color shieldColor1;

	public const float flashSpeed = 3;

	const float colorMultiplyer = 0.6f;

	public const float playerZ = -2;

    public bool isImmune { get { return immunityChances > 0; } }

    void Awake() {

    }

    /// <summary>
    /// Must run before the pawn is used: it builds the path rotated for team.index and derives the
    /// darker trail and end colour.
    /// </summary>
    public void setupAs(Team t) {
        team = t;
        path = new PiecePath(this, team.index);
        myColor = team.color.pawnColor;
        spriteRenderer.color = MUtils.multiplied(myColor, 0.8f);
		myColorDarkened = MUtils.multiplied (myColor, colorMultiplyer);

		TrailRenderer trail = GetComponent<TrailRenderer>(); 
		trail.startColor = myColorDarkened;
		trail.endColor = myColor;

		shieldColor0 = shieldRenderer.color;
		// The second shield colour is the first made 0.3 more opaque; Update pulses between the
		// two.
		shieldColor1 = MUtils.colorWithAlpha (shieldColor0, shieldColor0.a + 0.3f);
    }

    /// <summary>
    /// Places the pawn at num steps without animation. It replays the path from the start, so the
    /// step counters match the drawn position. 0 is the start square and any negative value is
    /// home.
    /// </summary>
    public void setPosition(int num) {
        if(hasShrunk) {
            rescale(false);
        }
        path.reset();

        // -1 reserved for home position
        if (num < 0) {
            transform.localPosition = team.initalPawnPositions[index];
            return;
        }

        path.makeMovementActive();
        Vector3 pos = new Vector3(team.startPosition.x, team.startPosition.y, 0);
        if (num > 0) {
            Vector3[] movements = path.movementsFor(num, false);
            for (int i = 0; i < movements.Length; i++) {
                pos.x += movements[i].x;
                pos.y += movements[i].y;
            }
        }

        pos.z = getZ (pos.y);
		
        transform.localPosition = pos;

        List<Pawn> pawnsAtNewPosition = team.board.playersAtPosition(num, team.index);

        if (pawnsAtNewPosition.Count > 1) {
            // The other pawns on the square are laid out together with this one.
            setPositionsForPawns(pawnsAtNewPosition, false);
        }

    }

    /// <summary>
    /// Maps y in -7..7 to z in -2..-1, so pawns higher on the board are drawn behind; y 0 gives
    /// -1.5.
    /// </summary>
    float getZ(float y) {
        float percent = (y + 7) / 14;
        return playerZ + percent;
    }

    void Update() {

		// Glows while its team holds a rolled number this pawn can use, and fades otherwise.
		if (team.currentNum > 0 && canMove (team.currentNum)) {
			glowRenderer.color = Color.Lerp (glowRenderer.color, Color.white, Time.deltaTime * flashSpeed);
		}
		else {
			glowRenderer.color = Color.Lerp (glowRenderer.color, Color.clear, Time.deltaTime * flashSpeed);
		}
		if (isImmune) {
			shieldRenderer.color = Color.Lerp(shieldColor0, shieldColor1, Mathf.PingPong(Time.time * flashSpeed, 1));
		}
    }

    public void setOrientation() {
        Vector3 pos = transform.localPosition;
        Vector3 scale = transform.localScale;
        // Nothing to do when the sign of the y scale already matches the board's flip state.
        if ((team.board.isFlipped() && scale.y < 0) || (!team.board.isFlipped() && scale.y > 0)) {
            return;
        }

        if (team.board.isFlipped()) {
            scale.y = -Mathf.Abs(scale.y);
            // Mirrors depth: 1 - z + 2 * -2 equals -3 - z, so z -2 becomes -1 and the draw order
            // reverses with the flip.
            pos.z = 1 - pos.z + playerZ * 2;

        }
		else {
			scale.y = Mathf.Abs(scale.y);
            pos.z = getZ(pos.y);
        }
        AnimationController.controller.addMovementAnimationFor(transform, pos, 10f, null, Space.Self);
        AnimationController.controller.addScaleAnimationFor(transform, scale, 10f, null);
    }

    public bool isMovementActive() { return path.totalSteps > -1;  }
    
    public bool hasReachedEnd() {
        return path.isAtEnd();
    }

    public bool canBeImmune() {
        return !isImmune && isMovementActive() && !hasReachedEnd();
    }

    public void becomeImmune() {
        immunityChances = immunityChanceCount;
        shieldRenderer.gameObject.SetActive(true);
        team.board.showIMActivated(transform.position);
    }

    public void reduceImmunity() {
        immunityChances--;
        if (immunityChances <= 0) {
            shieldRenderer.gameObject.SetActive(false);
        }
    }

    public void showEnd() {
        spriteRenderer.color = myColorDarkened;
    }

    public bool canMove(int num) {
        // Blocked once home, or when the roll overshoots the last segment: with 2 steps left in
        // it, a 3 cannot move.
        if(hasReachedEnd() || path.path.Length - 1 == path.currentDirectionIndex && path.stepsLeftForCurrent() < num) {
            return false;
        }

        // A home pawn needs exactly a 6 to come out.
        if (!isMovementActive() && num != 6) {
            return false;
        }

        return num > 0;
    }

    public void tryMove(int steps, bool animate) {
        // gameLogic may refuse the move, and then nothing animates.
        if (!team.board.gameLogic.movePawn(steps, index, team))
            return;

        move(steps, animate);

    }

    public void move(int steps, bool animate) {

		SoundManager.manager.playSfx ("PawnMovment");

        //move pawn will activate path for pawn as well
        if (!isMovementActive()) {
            if (steps == 6) {
                path.makeMovementActive();
                team.board.stopTimer(); //timer should be stopped here, not shifted to teams

                Vector3 newPos = new Vector3(team.startPosition.x, team.startPosition.y, getZ(team.startPosition.y));
                AnimationController.controller.addMovementAnimationFor(transform, newPos, speed * 2, this, Space.Self);
            } else {
                Debug.Log("odd, attempted to bring out pawn without a 6");
                return;
            }
        } else {
            int presentSteps = path.totalSteps;
            Vector3[] movements = path.movementsFor(steps, true);

            // An empty movement list means nothing moved, so the turn passes at once, without a
            // completion.
            if (movements.Length == 0) {
                team.board.moveOnToNextTeam();
            }
            else {
                Vector3 startPos;
                // Leaving a shared square: the pawns left behind are laid out again, and this pawn
                // starts from its unshrunk position.
                if (hasShrunk) {
                    //recalculate moving to next position
                    rescaleAllAtPosition(presentSteps, true);
                    startPos = originalPosition;
                }
                else {
                    startPos = transform.localPosition;
                }

                Vector3 newPos = startPos;

                team.board.stopTimer(); //timer should be stopped here, not shifted to teams

                for (int i = 0; i < movements.Length; i++) {
                    newPos = newPos + movements[i];
                    newPos.z = getZ(newPos.y);
                    // Only the final segment gets this pawn as its completion target.
                    AnimationController.controller.addMovementAnimationFor(transform, newPos, speed, (i == movements.Length - 1 ? this : null), Space.Self);
                }
            }
        }
    }
    
    public void pathFinished() {
    }
    
    /// <summary>
    /// Completion of a move's last animation. On an unsafe square, pawns of other playing teams
    /// without immunity are sent home and the mover's team gets a repeat turn; own pawns and immune
    /// pawns stay. On a safe square every pawn stays. The turn is passed on at the end.
    /// </summary>
    public void completed() {
        List<Pawn> players = team.board.playersAtPosition(path.totalSteps, team.index);
        bool safeSpot = path.isOnSafeZone();
        
        if (safeSpot) {
			
			SoundManager.manager.playSfx ("SafeSpot");
		}
		
		if (players.Count > 1) {    //keep checking if enemies at destination
			Debug.Log (players.Count + " players exist here");

            List<Pawn> stayingPlayers;
            if (safeSpot) {
                stayingPlayers = players;
            } else {
                stayingPlayers = new List<Pawn>();
                foreach (Pawn p in players) {
                    if (p.team.index != team.index && p.team.status == TeamStatus.Playing && !p.isImmune) {
                        SoundManager.manager.playSfx ("KillSound");
                        team.board.gameLogic.setRepeatTurn(team.index);
                        p.goBackSimon();
                    } else {
                        stayingPlayers.Add(p);
                    }
                }
            }

            setPositionsForPawns(stayingPlayers, true);
        }

        if (path.isAtEnd()) { //pawn has reached home
			SoundManager.manager.playSfx ("PawnReachHome");
            //player in set of winning pieces for team             
            team.pawnReachedEnd();    //inform team that pawn has reached end

            Debug.Log("reached the end, yay!");
        }

        team.board.moveOnToNextTeam();
    }

    private void setPositionsForPawns(List<Pawn> players, bool animated) {
        // The grid side is ceil(sqrt(n)): 3 pawns give a 2x2 grid at half scale with offsets of
        // ±0.25, filling three cells; 5 pawns give a 3x3 grid at one third scale.
        int count = Mathf.CeilToInt(Mathf.Sqrt(players.Count));
        float scaleVal = 1f / count;
        Vector3 scale = new Vector3(scaleVal, scaleVal, 1);

        // Two pawns sit on a diagonal, at (-0.25,-0.25) and (0.25,0.25).
        if (players.Count == 2) {
            Vector2 offset = new Vector2(-scaleVal / 2, -scaleVal / 2);
            players[0].shrink(scale, offset, animated);
            offset = new Vector2(scaleVal / 2, scaleVal / 2);
            players[1].shrink(scale, offset, animated);
        } else {
            int currIndex = 0;
            for (int i = 0; i < count; i++) {
                for (int j = 0; j < count; j++) {
                    Vector2 offset = new Vector2(scaleVal * (i - (count / 2f)) + scaleVal / 2, scaleVal * (j - (count / 2f)) + scaleVal / 2);
                    players[currIndex].shrink(scale, offset, animated);
                    currIndex++;
                    if (currIndex >= players.Count) {
                        return;
                    }
                }
            }
        }
    }

    public void shrink(Vector3 scale, Vector2 offset, bool animated) {
        // The unshrunk position is saved only on the first shrink, so a repeated layout offsets
        // from the square's centre and not from an earlier offset.
        if (!hasShrunk) {
            originalPosition = transform.localPosition;
            
        }

        Vector3 position = originalPosition;

        position.x += offset.x;
        position.y += offset.y;
        position.z = getZ(position.y);

        if (team.board.isFlipped()) {
            scale.y = -Mathf.Abs(scale.y);
            position.z = 1 - position.z + playerZ * 2;
        }

        if (animated) {
            AnimationController.controller.addMovementAnimationFor(transform, position, 10f, null, Space.Self);
            AnimationController.controller.addScaleAnimationFor(transform, scale, 10f, null);
        }
        else {
            transform.localScale = scale;
            transform.localPosition = position;
        }
        hasShrunk = true;
    }
    //rescale all pawns at that position to reset them to orinigal position based on the updated info at player node
    public void rescaleAllAtPosition(int steps, bool animated) {
        if (hasShrunk) {
            rescale(animated);
        }

        //rescale pawns remaining there
        List<Pawn> players = team.board.playersAtPosition(steps, team.index);
        players.Remove(this);
        // A single pawn left behind returns to full size; two or more are laid out again.
        if (players.Count == 1) {
            players[0].rescale(animated);
        } else {
            Debug.Log("r");
            setPositionsForPawns(players, animated);
        }
    }

    // rescale this pawn and remove adjustment necessary to place it in grid
    public void rescale(bool animated) {
        // A flipped board keeps the pawn mirrored, as setOrientation and shrink do.
        Vector3 scale = team.board.isFlipped() ? new Vector3(1, -1, 1) : Vector3.one;
        if (animated) {
            AnimationController.controller.addScaleAnimationFor(transform, scale, 10f, null);
            AnimationController.controller.addMovementAnimationFor(transform, originalPosition, 10f, null, Space.Self);
        } else {
            transform.localScale = scale;
            transform.localPosition = originalPosition;
        }
        hasShrunk = false;
    }

    //bring piece back with a high speed movement
    public void goBackSimon() {
        if(hasShrunk) {
            rescale(false);
        }

        // The path is reset and replayed to get the same segments, which are then undone in
        // reverse order at four times the speed. The final reset clears the state that the replay
        // advanced.
        int steps = path.totalSteps;
        path.reset();

        Vector3[] movements = path.movementsFor(steps, false);
        Vector3 pos = transform.localPosition;
        for (int i = movements.Length - 1; i >= 0; i--) {
            pos -= movements[i];
            AnimationController.controller.addMovementAnimationFor(transform, pos, speed * 4, null, Space.Self);
        }
        AnimationController.controller.addMovementAnimationFor(transform, team.initalPawnPositions[index], speed * 4, null, Space.Self);
        path.reset();
    }
	
	//(another) hack to reset positions outside
	public void reset(bool animated) {
		// Restores full size first, then sends the pawn home, animated or at once; the path state
		// is cleared right away in both cases.
		if (hasShrunk) {
			rescale (animated);
		}
		if (animated) {
			AnimationController.controller.addMovementAnimationFor (transform, team.initalPawnPositions [index], speed * 2, null, Space.Self);
		}
		else {
			transform.localPosition = team.initalPawnPositions[index];
		}
		path.reset ();
	}
}
