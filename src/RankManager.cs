/*
 * Builds the rank list each time the rank panel is about to open. Old rows are destroyed, then one
 * row per rank is instantiated with its name, number and perks, plus the wins needed if that rank
 * is still locked. The player's own rank is highlighted, and the list is then scrolled to bring
 * the player's row into view.
 */
using UnityEngine;
using UnityEngine.UI;
using ui;

public class RankManager : MonoBehaviour
{
    public GameObject rankPrefab;
    public Transform listParent;
    [SerializeField] Sprite greenBg;
    // Start is called before the first frame update
    void Start()
    {

        transform.Find("RankPanel").GetComponent<UIAnimator>().willOpenCallback = OnRankPanelWillOpen;
    }

    void OnRankPanelWillOpen()
    {
        int myRank = PlayerInfo.myInfo.rank.number;
        // Destroy takes effect at the end of the frame, so the old rows briefly sit beside the new
        // ones.
        RefeshList();
        for (int i = 0; i < Ranks.ranks.Length; i++)
        {
            GameObject ranker = Instantiate(rankPrefab, listParent);

            var title = ranker.transform.GetChild(0).GetComponent<Text>();
            var number = ranker.transform.GetChild(1).GetChild(0).GetComponent<Text>();

            var features = ranker.transform.GetChild(2).GetComponent<EmojiText>();
            var lockText = ranker.transform.GetChild(3).GetComponent<Text>();

            title.text = Ranks.ranks[i].name();
            number.text = "" + Ranks.ranks[i].number;

            if (myRank == Ranks.ranks[i].number)
            {
                title.color = Color.red;
                ranker.transform.GetComponent<Image>().color = Color.green;
                number.color = Color.green;
            }
           

            // Ranks at or below the player's rank number show no lock text.
            lockText.text = Ranks.ranks[i].number <= myRank ? "" : Ranks.ranks[i].winsNeeded + " WINS NEEDED";

            string featureList = "x" + Ranks.ranks[i].multiplier + " DICE MULTIPLIER ON EACH DICE ROLL\n"+
                                    Ranks.ranks[i].dailyCoins + " DAILY FREE COINS~~\n";
            features.text = featureList;
        }
        RefreshPosition();
    }

    private void RefeshList()
    {
        foreach (Transform child in listParent)
            Destroy( child.gameObject );
    }

    private void RefreshPosition()
    {
        Vector2 anchoredPos = listParent.GetComponent<RectTransform>().anchoredPosition;
        // The offset is the rank count minus the player's rank number, times one row height. With
        // 10 ranks, rank 3 and 80-pixel rows, y becomes 560.
        anchoredPos.y = (Ranks.ranks.Length - PlayerInfo.myInfo.rank.number) * rankPrefab.GetComponent<RectTransform>().rect.height;
        listParent.GetComponent<RectTransform>().anchoredPosition = anchoredPos;
    }
    
}
