/*
 * Base class for game setup screens. It holds the player count and colour index that UI callbacks
 * set, restores the saved colour into the toggles, and saves the chosen colour when play runs.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class CoreGameSelectionUI : MonoBehaviour
{
    public int players, selectedColorIndex;

    public void loadColor(Transform parent)
    {
        // A saved value outside the colour range leaves every toggle off.
        int type = Utils.prefs.get<int>("pref_color");

        Transform content = parent.Find("ColourSelection");
        for (int i = 0; i < LudoColors.ludoColors.Length; i++)
        {
            content.Find("Toggle" + i).GetComponent<Toggle>().isOn = i == type;
        }
    }

    public virtual void toggledPieceType(int type)
    {
        selectedColorIndex = type;
    }

    public virtual void setPlayerCount(int players)
    {
        this.players = players;
    }

    public virtual void play()
    {
        Utils.prefs.set("pref_color", selectedColorIndex);
    }
}
