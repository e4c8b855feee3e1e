/*
 * Fills the leaderboard panel with the global ranking from the server and a buddy ranking built on
 * the device. Each opening of the panel sends the request through getLeaderBoard. recievedData
 * builds both lists and queues refreshLeaderboard on the foreground thread, which rebuilds the
 * rows.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class leaderboard : MonoBehaviour
{
    List<PlayerInfo> globalList = new List<PlayerInfo>();
    List<PlayerInfo> localList = new List<PlayerInfo>();

    public GameObject LeaderboardList;
    public GameObject loading;
    public Text partitionText;
    public Transform ListParent;
    void Start()
    {
        // Every opening of the panel sends a new request.
        transform.Find("LeaderboardPanel").GetComponent<UIAnimator>().willOpenCallback = getLeaderBoard;

        LBClient.universal.mapResponseFor("leaderboard", recievedData);
    }

    void Update()
    {

    }

    public void getLeaderBoard()
    {
        Debug.Log("request sent");
        loading.GetComponent<Text>().text = "LOADING...";
        LBClient.universal.setCustomErrorHandles(LBClientResult.ConnectFailed, LBClientResult.SendError, LBClientResult.TimeoutError);
        LBClient.universal.sendData("leaderboard");

    }
    void recievedData(LBClientResult result, JObject data)
    {
        if (result != LBClientResult.OK)
        {
            // The error text goes through the foreground queue, as all UI changes here do.
            Threading.threading.addForegroundTask(() =>
            {

                loading.GetComponent<Text>().text = LBClient.universal.textForError(result, "") + "\nPlease try again";
            });
            return;
        }

        globalList.Clear();
        localList.Clear();

        // Buddies plus the player, sorted by leaderboardPosition and cut to the first 15. For
        // example, 20 buddies give 21 entries and 15 are kept; 3 buddies give 4 and all are kept.
        localList = BuddiesUI.userBuddies.ToList();
        localList.Add(PlayerInfo.myInfo);
        int count = System.Math.Min(localList.Count, 15);
        localList = localList.OrderBy(o => o.leaderboardPosition).ToList().GetRange(0, count);

        // Each entry of the "global" array becomes a PlayerInfo, kept in server order.
        List<JToken> list = data.GetValue("global").ToObject<List<JToken>>();
        globalList = parseList(list);


        Threading.threading.addForegroundTask(() =>
        {
            refreshLeaderboard();
        });

    }

    List<PlayerInfo> parseList(List<JToken> list)
    {
        List<PlayerInfo> resultList = new List<PlayerInfo>();
        for (int i = 0; i < list.Count; i++)
        {
            PlayerInfo info = new PlayerInfo(list[i]);
            resultList.Add(info);
        }
        return resultList;
    }

    void refreshLeaderboard()
    {
        // Rows from the previous request are removed before the new ones are added.
        foreach (Transform t in ListParent)
        {
            Destroy(t.gameObject);
        }

        // Two empty lists count as an error, and the loading text is shown again.
        if (globalList.Count == 0 && localList.Count == 0)
        {
            loading.GetComponent<Text>().text = "some error occured try again";
            loading.SetActive(true);
            return;
        }

        loading.SetActive(false);
        for (int i = 0; i < globalList.Count; i++)
        {
            PlayerInfo info = globalList[i];
            GameObject LeaderboardEntry = Instantiate(LeaderboardList, ListParent);
            LeaderboardEntry.GetComponent<leaderboardList>().SetInfo(info);
        }

        // Buddy rows follow the global rows, under a header.
        if (localList.Count > 0)
        {

            GameObject partText = Instantiate(partitionText, ListParent).gameObject;
            partText.GetComponent<Text>().text = "BUDDY LEADERBOARD";

            for (int i = 0; i < localList.Count; i++)
            {
                PlayerInfo info = localList[i];
                GameObject LeaderboardEntry = Instantiate(LeaderboardList, ListParent);
                LeaderboardEntry.GetComponent<leaderboardList>().SetInfo(info);
            }
        }

    }

}
