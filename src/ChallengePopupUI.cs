/*
 * Popup shown when another player sends a challenge. It shows the challenger and the entry cost,
 * and accepting opens a ChallengeMultiplayerUI set to join that room. Rejecting sends the room
 * uuid to the server and closes the popup. The coin purchase and ad handlers redraw the text after
 * the purchase panel closes or an ad succeeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class ChallengePopupUI : MonoBehaviour
{
    public Button buyMoreCoins, watchAds, Accept;
    public Text coins, title, entry;
    public string roomUUID = "1312312", challengerUUID = "Challenger";
    public uint entryCoins = 200;

    public ChallengeMultiplayerUI challengeUIPrefab;

    UIAnimator iapPanel;
    AdsUI adsUI;

    private void Awake()
    {
        iapPanel = transform.parent.Find("InAppPanel").GetComponent<UIAnimator>();
        adsUI = FindObjectOfType<AdsUI>();
    }

    void Update()
    {
    }

    #region MAINMETHODS

    /// <summary>
    /// When called on a prefab, returns a new copy under the first Canvas found.
    /// </summary>
    public ChallengePopupUI show()
    {
        return Instantiate(this, FindObjectOfType<Canvas>().transform);
    }

    #endregion

    #region UI_HANDLES

    /// <summary>
    /// Hides the buy and ad buttons and enables accept without checking coins.
    /// </summary>
    public void refreshUi()
    {
        title.text = challengerUUID.ToUpper() + " HAS CHALLENGED YOU!";
        entry.text = "ENTRY - " + entryCoins + "~";

        Text acceptText = Accept.transform.GetChild(0).GetComponent<Text>();

        buyMoreCoins.gameObject.SetActive(false);
        watchAds.gameObject.SetActive(false);
        Accept.interactable = true;
        acceptText.text = "ACCEPT";
    }

    /// <summary>
    /// Passes null as the challenged uuid, because joining uses only the room uuid.
    /// </summary>
    public void accept()
    {
        newChallengeMultiplayerUI().setProperties(roomUUID, entryCoins, null);
    }

    public void reject()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters["roomUUID"] = roomUUID;
        LBClient.universal.sendData("challenge_reject", parameters);
        GetComponent<UIAnimator>().close();
    }

    public void byMore()
    {
        iapPanel.transform.SetAsLastSibling();
        iapPanel.open();
        // The callback is set after opening and cleared in refresh, so it fires once.
        iapPanel.didFinishClosing = new Task(refresh);
    }

    void refresh()
    {
        iapPanel.didFinishClosing = null;
        refreshUi();
    }

    public void earnMore()
    {
        adsUI.showAd(false);
        adsUI.onAdSuccess = new Task(refreshUi);
    }
    #endregion

    public ChallengeMultiplayerUI newChallengeMultiplayerUI()
    {
        ChallengeMultiplayerUI challengeUI = Instantiate(challengeUIPrefab, FindObjectOfType<Canvas>().transform);
        challengeUI.GetComponent<UIAnimator>().open();
        return challengeUI;
    }
}
