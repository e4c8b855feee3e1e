/*
 * Runs the buddy screen. It keeps static lists of buddies, incoming requests, sent requests,
 * search results and social-network friends, fills them from server replies, and rebuilds rows
 * from them. Start registers handlers for the "search" and "buddies" replies. readData passes each
 * "buddies" reply to setBuddies, which rewrites the static lists, and then to setBuddiesUI, which
 * clears the row containers and makes one BuddyUI row per entry. The send, accept, reject and
 * remove methods change the local lists first and then send the request to the server.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class BuddiesUI : MonoBehaviour
{
    /// <summary>
    /// Ceiling on maxBuddies: BuyBuddySlots opens the purchase popup only while maxBuddies is below
    /// it.
    /// </summary>
    public const int MAX_TOTAL_BUDDIES = 250;
    public GameObject BuddiesPanel;
    public Transform AddPanel, RequestPanel, ShowPanel;
    /// <summary>
    /// The authored text of infoText, captured in Start so readData can put it back after a failure
    /// message has replaced it.
    /// </summary>
    string ogInfoText;

    public BuddyUI buddyUIPrefab;
    public Transform buddiesParent, pendingParent, searchingParent;
    public GameObject infoText, noPendingText;
    public Text separateText, counterText;

    public GameObject counterObj;
    public Text buddiesSlotsText;

    /// <summary>
    /// These lists are static, so BuddyUI rows can read and change them without a BuddiesUI
    /// reference. setBuddies clears and refills userBuddies, pendingBuddies and sentList from each
    /// "buddies" reply.
    /// </summary>
    public static List<PlayerInfo> userBuddies = new List<PlayerInfo>();
    public static List<PlayerInfo> pendingBuddies = new List<PlayerInfo>();
    public static List<PlayerInfo> searchList = new List<PlayerInfo>();
    public static List<PlayerInfo> sentList = new List<PlayerInfo>();

    private struct FbNonPlaying
    {
        public string id, name;
        public FbNonPlaying(string id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }

    /// <summary>
    /// Player record for a social-network friend who also plays. The social-network id comes from
    /// the last element of the same token the base constructor parses.
    /// </summary>
    public class PlayerInfoFB : PlayerInfo
    {
        public string fbId;

        public PlayerInfoFB(JToken list) : base(list)
        {
            fbId = list.Last.ToObject<string>();
        }
    }

    /// <summary>
    /// Maps a social-network id to a display name. loadFBFriends fills it, and setBuddiesUI uses it
    /// to name friends who do not play.
    /// </summary>
    public static Dictionary<string, string> fbFriendList = new Dictionary<string, string>();
    public static List<PlayerInfoFB> fbPlayingBuddies = new List<PlayerInfoFB>();
    /// <summary>
    /// Ids of social-network friends the server reports as not playing. Each reply replaces the
    /// whole list rather than clearing it.
    /// </summary>
    public static List<string> nonPlayFBBuddies = new List<string>();

    /// <summary>
    /// The buddy slot limit. Each "buddies" reply overwrites it and AddBuddySlots raises it, so 10
    /// holds only until the first reply.
    /// </summary>
    public static int maxBuddies = 10;

    public InputField searchName;

    /// <summary>
    /// Hooks the panel's open callback and the two server replies. The "search" handler ignores
    /// failures, so earlier results stay on screen.
    /// </summary>
    private void Start()
    {
        transform.Find("BuddiesPanel").GetComponent<UIAnimator>().willOpenCallback = () =>
        {
            OpenBuddiesPanel();
        };

        ogInfoText = infoText.GetComponent<Text>().text;
        LBClient.universal.mapResponseFor("search", (result, param) =>
        {
            if (result == LBClientResult.Success)
            {
                SetNames(param);
            }
        });

        LBClient.universal.mapResponseFor("buddies", readData);
    }

    /// <summary>
    /// Opens on the buddies tab and hides the pending-request badge until the next rebuild sets it
    /// again.
    /// </summary>
    public void OpenBuddiesPanel()
    {
        OpenShowPanel();
        counterObj.SetActive(false);

    }

    /// <summary>
    /// The three tab panels are ordered by sibling index so the chosen one, at index 3, draws above
    /// the others, and its tab is tinted light grey while the others are white. Unlike the other
    /// two tabs, this one does not call BackFromBuddies, so a search in progress is kept.
    /// </summary>
    public void OpenAddPanel()
    {
        AddPanel.SetSiblingIndex(3);
        RequestPanel.SetSiblingIndex(2);
        ShowPanel.SetSiblingIndex(1);

        AddPanel.GetComponent<Image>().color = new Color(0.9f, 0.9f, 0.9f);
        RequestPanel.GetComponent<Image>().color = Color.white;
        ShowPanel.GetComponent<Image>().color = Color.white;
    }

    public void OpenRequestPanel()
    {
        AddPanel.SetSiblingIndex(2);
        RequestPanel.SetSiblingIndex(3);
        ShowPanel.SetSiblingIndex(1);
        BackFromBuddies();

        RequestPanel.GetComponent<Image>().color = new Color(0.9f, 0.9f, 0.9f);
        AddPanel.GetComponent<Image>().color = Color.white;
        ShowPanel.GetComponent<Image>().color = Color.white;
    }

    public void OpenShowPanel()
    {
        AddPanel.SetSiblingIndex(1);
        RequestPanel.SetSiblingIndex(2);
        ShowPanel.SetSiblingIndex(3);
        BackFromBuddies();

        ShowPanel.GetComponent<Image>().color = new Color(0.9f, 0.9f, 0.9f);
        RequestPanel.GetComponent<Image>().color = Color.white;
        AddPanel.GetComponent<Image>().color = Color.white;
    }

    /// <summary>
    /// Sends a search only for names of 4 to 15 characters, and the "search" mapping from Start
    /// handles the reply. A 16-character name also gets the at-least-4 message.
    /// </summary>
    public void CheckNameEntered()
    {
        string name = searchName.text;
        if (name.Length >= 4 && name.Length <= 15)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("search_str", name);

            LBClient.universal.sendData("search", parameters);
        }
        else
        {
            AlertPopup.showErrorAlert("ERROR", "PLEASE ENTER AT LEAST 4 CHARACTERS!");
        }
    }

    /// <summary>
    /// Handles every "buddies" reply. It hides the working screen that RefreshBuddyList showed,
    /// whether or not the request succeeded.
    /// </summary>
    public void readData(LBClientResult result, JObject parameters)
    {
        WorkingScreen.instance.hide();
        if (result == LBClientResult.Success)
        {
            setBuddies(parameters);
            infoText.GetComponent<Text>().text = ogInfoText;
            setBuddiesUI();
        }
        else
        {
            infoText.GetComponent<Text>().text = "BUDDY REQUEST FAILED";
        }
    }

    /// <summary>
    /// Expects "list", "pending", "sent" and "max_buddies" in the reply. "playing_fb" and
    /// "non_playing_fb" are read only when "playing_fb" is present; otherwise both social-network
    /// lists end up empty.
    /// </summary>
    public static void setBuddies(JObject json)
    {
        List<JToken> newBuddiesObjects = json.GetValue("list").ToObject<List<JToken>>();
        List<JToken> pendingObjects = json.GetValue("pending").ToObject<List<JToken>>();
        List<JToken> sentObjects = json.GetValue("sent").ToObject<List<JToken>>();

        // The old count is read before clearing so the analytics task can compare it with the new
        // reply.
        int oldBuddiesCount = userBuddies.Count;
        userBuddies.Clear();
        pendingBuddies.Clear();
        sentList.Clear();
        fbPlayingBuddies.Clear();

        List<JToken> fbPlayingObjects = new List<JToken>();
        nonPlayFBBuddies = new List<string>();
        if (json.TryGetValue("playing_fb", out JToken fbBuddiesObjs))
        {
            fbPlayingObjects = fbBuddiesObjs.ToObject<List<JToken>>();
            nonPlayFBBuddies = json.GetValue("non_playing_fb").ToObject<List<string>>();
        }

        maxBuddies = json.GetValue("max_buddies").ToObject<int>();

        AddToAList(newBuddiesObjects, userBuddies);
        AddToAList(pendingObjects, pendingBuddies);
        AddToAList(sentObjects, sentList);

        for (int i = 0; i < fbPlayingObjects.Count; i++)
        {
            PlayerInfoFB buddy = new PlayerInfoFB(fbPlayingObjects[i]);
            fbPlayingBuddies.Add(buddy);
        }

        // Analytics run as a foreground task. The difference is absolute, so going from 5 to 3
        // buddies reports 2, the same as going from 3 to 5.
        Threading.threading.addForegroundTask(new Task(() => {
            // The change against the list this reply replaced.
            GAnalytics.buddiesAddAnalytics(Mathf.Abs(newBuddiesObjects.Count - oldBuddiesCount), "server");
        }));
    }

    /// <summary>
    /// Appends without clearing, so each caller clears the target list first.
    /// </summary>
    static void AddToAList(List<JToken> jObjects, List<PlayerInfo> infos)
    {
        for (int i = 0; i < jObjects.Count; i++)
        {
            PlayerInfo info = new PlayerInfo(jObjects[i]);
            infos.Add(info);
        }
    }

    /// <summary>
    /// Fills the buddies container with buddies, then a heading, then playing social-network
    /// friends not yet linked, then invitable non-playing friends. It then fills the pending
    /// container with incoming requests, a heading, and sent requests.
    /// </summary>
    public void setBuddiesUI()
    {
        // Old rows are destroyed and detached first, so the childCount checks below count only new
        // rows.
        UpdateBuddiesSlots();
        clearUI(buddiesParent);
        clearUI(pendingParent);
        clearUI(searchingParent);

        makeUI(buddiesParent, userBuddies, BuddySlotType.Buddy);

        // The heading appears when either social-network list has entries, even if no playing
        // friend passes the Addable filter below.
        if (fbPlayingBuddies.Count > 0 || nonPlayFBBuddies.Count > 0)
        {
            Instantiate(separateText, buddiesParent).text = "FACEBOOK FRIENDS";
        }

        for (int i = 0; i < fbPlayingBuddies.Count; i++)
        {
            BuddySlotType slotType = slotTypeForInfo(fbPlayingBuddies[i]);
            // Playing friends who are already buddies, pending or sent are skipped here, because
            // rows for those lists already show them.
            if (slotType == BuddySlotType.Addable)
            {
                Instantiate(buddyUIPrefab, buddiesParent).SetInfo(fbPlayingBuddies[i], slotType);
            }
        }

        for (int i = 0; i < nonPlayFBBuddies.Count; i++)
        {
            BuddyUI buddyUI = Instantiate(buddyUIPrefab, buddiesParent);
            string buddyId = nonPlayFBBuddies[i];
            // An id that the last social-network friend load did not return is shown by its id.
            string buddyName = fbFriendList.GetValueOrDefault(buddyId, buddyId);
            buddyUI.SetInfo(buddyName, buddyId);
        }

        // Checked after the social-network rows, so the empty message shows only when there are no
        // buddy rows and no social-network rows.
        infoText.SetActive(buddiesParent.childCount == 0);

        makeUI(pendingParent, pendingBuddies, BuddySlotType.Pending);

        // The REQUESTS SENT heading is added only when both groups are present, so it separates
        // them.
        if (sentList.Count > 0 && pendingBuddies.Count > 0)
        {
            Instantiate(separateText, pendingParent).text = "REQUESTS SENT";
        }
        makeUI(pendingParent, sentList, BuddySlotType.SentRequest);

        noPendingText.SetActive(pendingParent.childCount == 0);
        // The badge counts incoming requests only; sent requests do not add to it.
        counterObj.SetActive(pendingBuddies.Count > 0);
        counterText.text = "" + pendingBuddies.Count;
    }

    /// <summary>
    /// Used for search results. Each row's type is looked up against the current lists, so a result
    /// that is already a buddy or a request shows as such.
    /// </summary>
    private void makeUI(Transform parent, List<PlayerInfo> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            Instantiate(buddyUIPrefab, parent).SetInfo(list[i], slotTypeForInfo(list[i]));
        }
    }

    /// <summary>
    /// Makes rows for a list whose slot type is already known.
    /// </summary>
    private void makeUI(Transform parent, List<PlayerInfo> list, BuddySlotType type)
    {
        for (int i = 0; i < list.Count; i++)
        {
            Instantiate(buddyUIPrefab, parent).SetInfo(list[i], type);
        }
    }

    /// <summary>
    /// Fills searchList from the "players" array and drops the local player by uuid. The row
    /// rebuild is then posted as a foreground task through Threading.threading rather than done in
    /// place.
    /// </summary>
    public void SetNames(JObject json)
    {
        searchList.Clear();
        List<JToken> infoObjects = json.GetValue("players").ToObject<List<JToken>>();
        for (int i = 0; i < infoObjects.Count; i++)
        {
            PlayerInfo info = new PlayerInfo(infoObjects[i]);
            if (info.uuid != PlayerInfo.myInfo.uuid)
            {
                searchList.Add(info);
            }
        }

        Threading.threading.addForegroundTask(new Task(() => {
            SetSearchUI();
        }));
    }

    void SetSearchUI()
    {
        clearUI(searchingParent);
        makeUI(searchingParent, searchList);
    }

    /// <summary>
    /// Checks buddies, then pending, then sent, so an id found in more than one list takes the
    /// first match. An id found in none is Addable.
    /// </summary>
    BuddySlotType slotTypeForInfo(PlayerInfo info)
    {
        BuddySlotType slotType = BuddySlotType.Addable;
        if (Utils.listContainsUUID(userBuddies, info.uuid))
        {
            slotType = BuddySlotType.Buddy;
        }
        else if (Utils.listContainsUUID(pendingBuddies, info.uuid))
        {
            slotType = BuddySlotType.Pending;
        }
        else if (Utils.listContainsUUID(sentList, info.uuid))
        {
            slotType = BuddySlotType.SentRequest;
        }
        return slotType;
    }

    /// <summary>
    /// When not logged in, calls callback at once. Otherwise it queues a Graph API call for the
    /// user's friends on a foreground task and calls callback after the reply arrives, whether it
    /// failed or not.
    /// </summary>
    public static void getFBFriends(Task callback)
    {
        if (!FB.IsLoggedIn)
        {
            callback();
        }
        else
        {
            Threading.threading.addForegroundTask(new Task(() => {
                FB.API("/me?fields=friends", HttpMethod.POST, new FacebookDelegate<IGraphResult>((IGraphResult result) => {
                    // Only an empty or null error string counts as success.
                    if (string.IsNullOrEmpty(result.Error))
                    {
                        Debug.Log(result.RawResult);
                        loadFBFriends(result.RawResult);
                    }
                    else
                    {
                        Debug.Log("error in getting friends: " + result.Error);
                    }
                    if (callback != null)
                    {
                        callback();
                    }
                }));
            }));
        }
    }

    /// <summary>
    /// Expects "friends.data" to be an array of entries with "name" and "id". A reply without
    /// "friends" returns before the map is cleared, so the previous map is kept. Otherwise the map
    /// is rebuilt, and a repeated id keeps the last name.
    /// </summary>
    private static void loadFBFriends(string jsonStr)
    {
        if (!JsonConvert.DeserializeObject<JObject>(jsonStr).TryGetValue("friends", out JToken friends))
        {
            Debug.Log("no FB friends available");
            return;
        }

        JObject response = friends.ToObject<JObject>();
        List<JObject> dataArr = response.GetValue("data").ToObject<List<JObject>>();
        fbFriendList.Clear();

        foreach (var item in dataArr)
        {
            string fullName = item.GetValue("name").ToObject<string>();
            string fbId = item.GetValue("id").ToObject<string>();
            Debug.Log("FB " + fbId + " => " + fullName);
            fbFriendList[fbId] = fullName;
        }
    }

    /// <summary>
    /// Adds to sentList before the server answers, so slotTypeForInfo reports SentRequest straight
    /// away.
    /// </summary>
    public static void SendBuddyRequest(PlayerInfo info)
    {
        sentList.Add(info);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("uuid", info.uuid);
        LBClient.universal.sendData("send_buddy_request", parameters);
    }

    /// <summary>
    /// Moves the player from pending to buddies locally before sending. Redrawing the rows is left
    /// to the caller.
    /// </summary>
    public static void AcceptBuddyRequest(PlayerInfo buddy)
    {
        Utils.removeUUIDFromList(pendingBuddies, buddy.uuid);
        userBuddies.Add(buddy);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("uuid", buddy.uuid);
        LBClient.universal.setCustomErrorHandles();
        LBClient.universal.sendData("accept_buddy_request", parameters);

        GAnalytics.buddiesSubAnalytics(1, "buddyAdd");
    }

    /// <summary>
    /// Takes a uuid string rather than a PlayerInfo and only removes the entry from pending.
    /// </summary>
    public static void RejectBuddyRequest(string buddyId)
    {
        Utils.removeUUIDFromList(pendingBuddies, buddyId);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("uuid", buddyId);
        LBClient.universal.setCustomErrorHandles();
        LBClient.universal.sendData("reject_buddy_request", parameters);
    }

    /// <summary>
    /// Removes the buddy locally before sending; the rows are not redrawn here.
    /// </summary>
    public static void RemoveBuddy(string uuid)
    {
        Utils.removeUUIDFromList(userBuddies, uuid);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("uuid", uuid);

        LBClient.universal.setCustomErrorHandles();
        LBClient.universal.sendData("remove_buddy", parameters);
        
        GAnalytics.buddiesAddAnalytics(1, "buddyRemove");
    }

    /// <summary>
    /// Shows the working screen, which readData hides when the "buddies" reply arrives.
    /// </summary>
    public void RefreshBuddyList()
    {
        WorkingScreen.instance.show("WORKING...");
        LBClient.universal.setCustomErrorHandles();
        LBClient.universal.requestBuddies();
    }

    public void requestBuddyInfo()
    {
    }

    /// <summary>
    /// Clears the search field, the results and their rows. The request and buddies tabs call it
    /// when they open.
    /// </summary>
    public void BackFromBuddies()
    {
        searchName.text = "";
        searchList.Clear();
        clearUI(searchingParent);
    }

    /// <summary>
    /// The loop walks every child before any of them is removed.
    /// </summary>
    public void clearUI(Transform parentObj)
    {
        foreach (Transform child in parentObj)
        {
            Destroy(child.gameObject);
        }
        // Destroy takes effect at frame end; detached, the old rows no longer count as children.
        parentObj.DetachChildren();
    }

    /// <summary>
    /// Raises only the local limit; the next "buddies" reply overwrites it with the server value.
    /// </summary>
    public static void AddBuddySlots(int updateSlots)
    {
        maxBuddies += updateSlots;
    }

    public static void InviteNonFb()
    {
    }

    /// <summary>
    /// Slots left is the limit minus current buddies. With a limit of 10 and 7 buddies it shows 3,
    /// followed by the suffix MUtils gives for 3.
    /// </summary>
    public void UpdateBuddiesSlots()
    {
        int slotsLeft = maxBuddies - userBuddies.Count;
        buddiesSlotsText.text = "" + slotsLeft + " BUDDY SLOT" + MUtils.suffixForQuantity(slotsLeft) + " LEFT";
    }

    public void BuyBuddySlots()
    {
        if (maxBuddies < MAX_TOTAL_BUDDIES)
        {
            BuddyUI.CreateBuyPopup("BUY BUDDY SLOTS");
        }
    }
}
