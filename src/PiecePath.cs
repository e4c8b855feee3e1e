/*
 * Tracks one pawn's progress along its team's route, stored as segments of a direction and a
 * length made by rotating a shared default route. PiecePath holds the segment index, the steps
 * taken in that segment and the total count. DirectionInstruction also converts step counts
 * between teams, whose starts lie 13 squares apart, and steps team indices around the board.
 */
using System.Collections.Generic;
using UnityEngine;

public class PiecePath {
    public DirectionInstruction[] path;
    /// <summary>
    /// The segment the pawn is in, with currentSteps the steps already taken in it; totalSteps is
    /// -1 at home and 0 on the start square.
    /// </summary>
    public int currentDirectionIndex = 0;
    public int currentSteps = 0;

    //the totalsteps is shown for the purpose of debug
    public int totalSteps = -1;
    
    Pawn pawn;



    public PiecePath(Pawn pawn, int index) {
        this.pawn = pawn;
        path = DirectionInstruction.pathFor(index);
    }

    /// <summary>
    /// Advances the counters by steps and returns one vector per segment touched. From a fresh
    /// active path, 6 steps give (0,4), then (-1,1), then (-1,0), ending at total 6. It stops early
    /// when the route runs out, so the vectors may cover fewer steps than asked.
    /// </summary>
    public Vector3[] movementsFor(int steps, bool callAtEnd = true) {
        List<Vector3> vList = new List<Vector3>();

        int remainingSteps = steps;
        while (remainingSteps > 0) {
            if (currentDirectionIndex >= path.Length) {
                Debug.Log("no more path left!");
                break;
            }
            DirectionInstruction inst = path[currentDirectionIndex];
            
            //steps remaining in instruction
            int stepsRemainingInInstruction = inst.steps - currentSteps;
            int movement = (remainingSteps > stepsRemainingInInstruction ? stepsRemainingInInstruction : remainingSteps);
            Vector3 vector = new Vector3(inst.direction.x * movement, inst.direction.y * movement, 0);
            vList.Add(vector);
            currentSteps += movement;
            totalSteps += movement;

            // A finished segment moves on to the next one and clears its step count.
            if (currentSteps >= inst.steps) {
                currentDirectionIndex++;
                currentSteps = 0;
            }
            remainingSteps -= movement;
        }

        if (currentDirectionIndex >= path.Length & callAtEnd ) {
            pawn.pathFinished();
        }

        return vList.ToArray();
    }

    public int stepsLeftForCurrent() {
        return path[currentDirectionIndex].steps - currentSteps;
    }
    
    public void reset() {
        currentDirectionIndex = 0;
        currentSteps = 0;
        totalSteps = -1;

    }

    public void makeMovementActive() {
        totalSteps = 0;
    }

    public bool isAtEnd() {
        return totalSteps >= DirectionInstruction.maxSteps;
    }

    public bool isOnSafeZone() {
        // Safe squares repeat every 13 steps: the starts at multiples of 13 and the squares 8 past
        // each of them.
        return (totalSteps % DirectionInstruction.typeOffset == 0 || totalSteps == 8 || totalSteps == 21 || totalSteps == 34 || totalSteps == 47);
    }
	
}

public struct DirectionInstruction {

    /// <summary>
    /// Equals the sum of all segment lengths in defaultPath.
    /// </summary>
    public static int maxSteps = 56; //steps to reach home
    //utility offset constant for calculations
    public const int typeOffset = 13;

    internal static readonly DirectionInstruction[] defaultPath = {
            new DirectionInstruction(Vector2.up, 4), new DirectionInstruction(new Vector2(-1, 1), 1),
            new DirectionInstruction(Vector2.left, 5), new DirectionInstruction(Vector2.up, 2),
            new DirectionInstruction(Vector2.right, 5), new DirectionInstruction(new Vector2(1, 1), 1),
            new DirectionInstruction(Vector2.up, 5), new DirectionInstruction(Vector2.right, 2),
            new DirectionInstruction(Vector2.down, 5), new DirectionInstruction(new Vector2(1, -1), 1),
            new DirectionInstruction(Vector2.right, 5), new DirectionInstruction(Vector2.down, 2),
            new DirectionInstruction(Vector2.left, 5), new DirectionInstruction(new Vector2(-1, -1), 1),
            new DirectionInstruction(Vector2.down, 5), new DirectionInstruction(Vector2.left, 1),
            new DirectionInstruction(Vector2.up, 6) //Final
    };

    public Vector2 direction;
    public int steps;

    internal DirectionInstruction(Vector2 direction, int steps) {
        this.direction = direction;
        this.steps = steps;
    }

    internal static DirectionInstruction[] pathFor(int index) {
        float angle = Utils.angleOffset(index);
        return applyingRotationTransformTo(defaultPath, angle);
    }

    // apply rotation to initial pawn default path
    // default path ios for an L - rotate it around Z axis to align per team
    static DirectionInstruction[] applyingRotationTransformTo(DirectionInstruction[] path, float angle) {
        DirectionInstruction[] newDirs = new DirectionInstruction[path.Length];
        for (int i = 0; i < newDirs.Length; i++) {
            Vector2 prev = path[i].direction;
            // Only directions rotate and lengths stay, so every team's route is 56 steps long.
            Vector2 newDir = Quaternion.AngleAxis(angle, Vector3.forward) * prev; //rotate axis of imagination
            newDirs[i] = new DirectionInstruction(newDir, path[i].steps);
        }
        return newDirs;
    }

    // convert steps from one team path to another team
    public static int convert(int steps, int ofIndex, int toIndex) {

        if (ofIndex == toIndex) {
            return steps;
        } else if (steps > 50 || steps < 0) {
            // Squares past 50 lie in the team's own home column, shared with no other team.
            return -1;
        }

        int counter = 0;
        int checkIndex = ofIndex;

        // counter ends as the number of clockwise seats from ofIndex to toIndex; it reaches 4 only
        // when toIndex is outside 0..3.
        while (checkIndex != toIndex && counter < 4) {
            counter++;
            checkIndex++;
            if (checkIndex >= 4) {
                checkIndex = 0;
            }
            if (checkIndex == toIndex) {
                break;
            }
        }

        if (counter == 0 || counter >= 4) {
            return -1;
        }
        int toSteps = 0;
        // From team 0 to team 1 (counter 1), square 5 becomes 5 + 39 = 44 and square 20 becomes 7.
        if (steps < typeOffset * counter) {
            toSteps = steps + (typeOffset * (4 - counter));
        } else {
            toSteps = steps - typeOffset * counter;
        }

        if (toSteps > 50) {
            return -1;
        }
        return toSteps;
    }

    //clockwise rotation - returns the index of team after n iterations in a clockwise direction 
    public static int next(int fromIndex, int iterations) {
        int toReturn = fromIndex;
        for (int i = 0; i < iterations; i++) {
            toReturn++;
            if (toReturn >= 4) toReturn = 0;
        }
        return toReturn;
    }

    //anticlockwise rotation - returns the index of team after n iterations in an anti clockwise direction. 
    public static int prev(int fromIndex, int iterations) {
        // One step anticlockwise is three steps clockwise: prev(0, 1) is next(0, 3), which is 3.
        return next(fromIndex, 4 - iterations);
    }
}
