/*
 * Friends-room variant of the online multiplayer screen. After the inherited coin check for the
 * chosen bet tier, it creates a fresh shared game and either opens a new room at that tier or
 * joins one by the typed code.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class OnlineFriendsUI : OnlineMultiplayerUI
{
    public InputField inputField;
    public RectTransform createSection, joinSection;
    void Start()
    {
        loadColor(FindObjectOfType<Canvas>().transform.Find("OnlineFriends"));
    }

    void Update()
    {
    
    }

    public void createRoom()
    {
        if (makeRoom())
            LudoGame.currentGame.createRoom(false, betTier);
    }

    public void joinRoom()
    {
        // Codes are upper-cased so that lowercase typing still matches.
        if (makeRoom())
            LudoGame.currentGame.joinRoom(inputField.text.ToUpper(), false);
    }
    bool makeRoom()
    {
        if (!coinsSufficient())
            return false;
        LudoGame.currentGame = new LudoGame(this, selectedColorIndex);
        return true;
    }

    //ANIMATION    
    public void openCreateSection()
    {
        // Later siblings draw on top, so placing the create section just after the join section
        // shows it in front; the join variant places it just before.
        createSection.SetSiblingIndex(joinSection.GetSiblingIndex() + 1);
    }
    public void openJoinSection()
    {
        createSection.SetSiblingIndex(joinSection.GetSiblingIndex() - 1);
    }
}
