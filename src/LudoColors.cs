/*
 * Builds the shared LudoColor table in Awake from the four inspector colours, and each entry takes
 * its array position as its index. Pawn colours are the base colour scaled by 0.8 through
 * MUtils.multiplied.
 */
using UnityEngine;

public class LudoColors : MonoBehaviour {
    
    void Awake () {
	for (int i = 0; i < ludoColors.Length; i++) {
	    ludoColors[i] = new LudoColor(colors[i], i);
	}
    }


    public Color[] colors = new Color[4];

    //red 0
    //yellow 3
    //green 2
    //blue 1
    //in U C NE order
    public static LudoColor[] ludoColors = new LudoColor[4];
}

public struct LudoColor {
    public Color mainColor;
    public Color pawnColor;
    public Color dieColor;
    public Color uiColor;

    public int index;

    public LudoColor(Color color, int index) {
	this.mainColor = color;
	this.pawnColor = MUtils.multiplied(color, 0.8f);
	this.dieColor = color;
	this.uiColor = color;
	this.index = index;
    }
}
