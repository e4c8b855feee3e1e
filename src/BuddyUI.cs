/*
 * Defines the buddy row types and the row component that BuddiesUI makes for each entry. SetInfo
 * takes either a player record and a type, or a social-network name and id for an invite row, and
 * sets text, buttons, background colour and picture to match. AcceptBuddy branches on the stored
 * type to send a request, accept one, or send an invite. Sending and accepting first check
 * BuddiesUI.maxBuddies and open the slot purchase popup when the slots are full.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Facebook.Unity;
using UnityEngine.Purchasing;

/// <summary>
/// Buddy, Pending and SentRequest match BuddiesUI's three lists. Addable is a player in none of
/// them, and FBInvitable is a non-playing social-network friend.
/// </summary>
public enum BuddySlotType
{
    Buddy = 0,
    Pending = 1,
    SentRequest = 2,
    Addable = 3,
    FBInvitable = 4,
}

public class BuddyUI : MonoBehaviour
{
    /// <summary>
    /// Row backgrounds: the default colour for non-buddy player rows, buddyColor for buddies, and
    /// fbColor for invite rows.
    /// </summary>
    public static readonly Color32 defaultColor = new Color32(19, 90, 150, 255), buddyColor = new Color32(18, 149, 60, 255), fbColor = new Color32(46, 150, 235, 255);

    public Text playerUuid;
    public Image playerImage;
    public Button acceptButton;
    public GameObject rejectButton;
    public Image bgImage;

    public BuddySlotType slotType;
    PlayerInfo info;

    public void SetInfo(PlayerInfo info, BuddySlotType type)
    {
        slotType = type;
        this.info = info;

        // Unity rich text: the uuid at size 41, above an orange line with the leaderboard
        // position.
        playerUuid.text = "<size=41>" + info.uuid + "</size>\n<color=orange>🏆" + info.leaderboardPosition + "</color>";

        // Reject shows only for incoming requests. Accept is hidden only for buddies; for the
        // other types the switch below sets its label.
        rejectButton.SetActive(slotType == BuddySlotType.Pending);
        acceptButton.gameObject.SetActive(slotType != BuddySlotType.Buddy);
        if (slotType != BuddySlotType.Buddy)
        {
            Text acceptText = acceptButton.transform.GetChild(0).GetComponent<Text>();
            bgImage.color = defaultColor;
            switch (slotType)
            {
                case BuddySlotType.Pending: acceptText.text = "ACCEPT"; break;
                // Rows are newly instantiated on each rebuild, so only SentRequest sets
                // interactable and the others keep the prefab's value.
                case BuddySlotType.SentRequest: acceptButton.interactable = false; acceptText.text = "SENT"; break;
                case BuddySlotType.Addable: acceptText.text = "ADD"; break;
                default: break;
            }
        }
        else
        {
            bgImage.color = buddyColor;
        }
        
        this.info.setPicture(playerImage);
    }

    /// <summary>
    /// Builds an invite row. The font is made smaller for the two-line name and prompt, and the
    /// picture is downloaded by social-network id. info is not assigned here.
    /// </summary>
    public void SetInfo(string fbName, string fbId)
    {
        slotType = BuddySlotType.FBInvitable;
        this.playerUuid.fontSize = 25;
        this.playerUuid.text = fbName + "\nINVITE NOW!";
        rejectButton.SetActive(false);
        acceptButton.gameObject.SetActive(true);
        acceptButton.transform.GetChild(0).GetComponent<Text>().text = "INVITE";
        bgImage.color = fbColor;
        PPLoader.loader.download(Utils.ppUrlForFBUser(fbId), sprite => playerImage.sprite = sprite);
    }

    public void ShowBuddyInfo()
    {
        PlayerInfoDisplay.displayInfo(info, (slotType == BuddySlotType.Buddy) ? PlayerInfoDisplayType.Buddy : PlayerInfoDisplayType.NonBuddy);
    }

    public void setAcceptButtonText(string text)
    {
        acceptButton.transform.GetChild(0).GetComponent<Text>().text = text;
    }

    /// <summary>
    /// Buddy rows hide the accept button, so only the Addable, FBInvitable and Pending types are
    /// handled.
    /// </summary>
    public void AcceptBuddy()
    {
        if (slotType == BuddySlotType.Addable)
        {
            int maxBuddies = BuddiesUI.maxBuddies;
            // Only current buddies count against the limit; sent requests do not take a slot in
            // this check.
            if (BuddiesUI.userBuddies.Count < maxBuddies)
            {
                BuddiesUI.SendBuddyRequest(info);
                setAcceptButtonText("SENT");
                acceptButton.interactable = false;
            }
            else
            {
                CreateBuyPopup("BUDDY SLOTS FULL!");
            }
        }
        else if (slotType == BuddySlotType.FBInvitable)
        {
            Debug.Log("FB Invite");
            Utils.sendFBInvite();
        }
        else if (slotType == BuddySlotType.Pending)
        {
            int maxBuddies = BuddiesUI.maxBuddies;
            if (BuddiesUI.userBuddies.Count < maxBuddies)
            {
                BuddiesUI.AcceptBuddyRequest(info);
                // Rebuilds every row so the accepted player moves from the pending container to
                // the buddies container.
                FindObjectOfType<BuddiesUI>().setBuddiesUI();
            }
            else
            {
                CreateBuyPopup("BUDDY SLOTS FULL!");
            }
        }
    }

    public void RejectBuddy()
    {
        BuddiesUI.RejectBuddyRequest(info.uuid);
        FindObjectOfType<BuddiesUI>().setBuddiesUI();
    }

    /// <summary>
    /// Builds a three-button alert: the two buddy-slot products looked up by their IAPs indexes,
    /// then CANCEL with a null action. Titles and actions are matched by position, and the body
    /// text is empty.
    /// </summary>
    public static void CreateBuyPopup(string title)
    {
        string text = "";
        List<string> buttonTitles = new List<string>();
        List<OnAlertButtonPressed> actions = new List<OnAlertButtonPressed>();

        IAPs iaps = FindObjectOfType<IAPs>();
        Product product1 = iaps.productForId(IAPs.productIds[IAPs.tenBuddiesProductIndex]);
        Product product2 = iaps.productForId(IAPs.productIds[IAPs.twentyFiveBuddiesProductIndex]);

        buttonTitles.Add(IAPs.displayTextForGeneralIAP(product1));
        buttonTitles.Add(IAPs.displayTextForGeneralIAP(product2));
        buttonTitles.Add("CANCEL");

        actions.Add(() => {
            iaps.BuyProductID(IAPs.productIds[IAPs.tenBuddiesProductIndex]);
        });

        actions.Add(() => {
            iaps.BuyProductID(IAPs.productIds[IAPs.twentyFiveBuddiesProductIndex]);
        });

        actions.Add(null);

        AlertPopup.showAlertV(title, text, buttonTitles, actions);
    }
}
