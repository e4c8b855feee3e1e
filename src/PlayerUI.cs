/*
 * Drives one player's in-game panel. placeUI mirrors the layout for seat positions, setup colors
 * the panel from the team and builds the chance meter, and Update animates the turn highlight and
 * the online turn timer every frame. The team field must be assigned before setup, and Update does
 * nothing while it is null. Other calls show the name, speech bubbles, finishing position, win
 * crown and remaining chances, and open the profile popup for online players.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PlayerUI : MonoBehaviour {

    public float speed = 5;
    public float flashSpeed = 3;

    public Image profilePicture;

    public Image fill;
    public Image currentDisplay;
    public Image pawnColor;
    public Text text;
    public GameObject speechBubble;
    public GameObject crown;

    private SpriteRenderer positionBG;
    private SpriteRenderer cover;

    [HideInInspector]
    public Team team;
    private Color teamColor;
    private Image image;
    /// <summary>
    /// One fill image per chance, created by setup only when chances are enabled.
    /// </summary>
    private Image[] chanceFills;

    /// <summary>
    /// The panel image's original material, reapplied on this team's turn and removed otherwise.
    /// </summary>
    private Material myMaterial;

    void Awake()
    {
        fill.enabled = false;
        speechBubble.SetActive(false);
        image = GetComponent<Image>();
        myMaterial = image.material;
    }

    public void placeUI(int index, bool surroundMode)
    {
        // Seat 0 keeps the prefab layout.
        if (index == 0)
            return;
        RectTransform rt = GetComponent<RectTransform>();
        RectTransform speechBubble = rt.Find("SpeechBubble").GetComponent<RectTransform>();
        // The bubble flips per seat: seat 1 flips vertically, seat 2 flips both ways and seat 3
        // flips horizontally.
        speechBubble.localScale = new Vector3(index == 2 || index == 3 ? -1 : 1, index == 1 || index == 2 ? -1 : 1, 1);
        // The text child copies the parent's scale, so the two flips cancel and the text reads
        // normally.
        speechBubble.GetChild(0).localScale = speechBubble.localScale;
        RectTransform pp = rt.Find("PPContainer").GetComponent<RectTransform>();
        RectTransform text = rt.Find("Text").GetComponent<RectTransform>();
        if (index == 2 || index == 3)
        {
            mirrorX(rt);
            mirrorX(pp);
            mirrorX(rt.Find("Image").GetComponent<RectTransform>());
            RectTransform chances = rt.Find("ChanceMeter").GetComponent<RectTransform>();
            mirrorX(chances);
            chances.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            mirrorX(text);
            text.GetComponent<Text>().alignment = TextAnchor.MiddleRight;
            // Both bubble offsets move by the bubble's width to make up for the horizontal flip.
            float speechBubbleChangeBy = speechBubble.rect.width;
            speechBubble.offsetMin = new Vector2(speechBubbleChangeBy + speechBubble.offsetMin.x, speechBubble.offsetMin.y);
            speechBubble.offsetMax = new Vector2(speechBubbleChangeBy + speechBubble.offsetMax.x, speechBubble.offsetMax.y);
        }
        if (index == 1 || index == 2)
        {
            // Seats 1 and 2 move the bubble down by a third of its height.
            speechBubble.anchoredPosition = new Vector2(speechBubble.anchoredPosition.x, speechBubble.anchoredPosition.y - speechBubble.rect.height / 3.0f);
            if (surroundMode)
            {
                // In surround mode these seats flip the picture vertically and the name on both
                // axes, with the text alignment set per seat.
                pp.Find("ImageMask").Find("ProfilePicture").localScale = new Vector3(1, -1, 1);
                text.localScale = new Vector3(-1, -1, 1);
                text.GetComponent<Text>().alignment = index == 1 ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
            }
        }
    }

    private void mirrorX(RectTransform rt)
    {
        // Reflects the anchors about the horizontal centre, so anchors 0.1–0.3 become 0.7–0.9. The
        // old min is saved because anchorMin is written before anchorMax is computed.
        Vector2 oldMin = rt.anchorMin;
        Vector2 oldOffsetMin = rt.offsetMin;
        Vector2 oldOffsetMax = rt.offsetMax;
        rt.anchorMin = new Vector2(1 - rt.anchorMax.x, oldMin.y);
        rt.anchorMax = new Vector2(1 - oldMin.x, rt.anchorMax.y);
        // Point anchors only need the anchored position negated; stretched anchors swap and negate
        // the horizontal offsets.
        if (rt.anchorMin.x.Equals(rt.anchorMax.x))
        {
            rt.anchoredPosition = new Vector2(-rt.anchoredPosition.x, rt.anchoredPosition.y);
        }
        else
        {
            rt.offsetMin = new Vector2(-oldOffsetMax.x, oldOffsetMin.y);
            rt.offsetMax = new Vector2(-oldOffsetMin.x, oldOffsetMax.y);
        }
    }

    public void setup()
    {
        teamColor = team.color.uiColor;
        // The cover and position background are rotated around the board centre by the team's seat
        // angle.
        float angle = Utils.angleOffset(team.index);
        cover = team.transform.Find("Cover").GetComponent<SpriteRenderer>();
        cover.transform.RotateAround(team.board.transform.position, Vector3.forward, angle);
        positionBG = team.transform.Find("BGText").GetComponent<SpriteRenderer>();
        positionBG.transform.RotateAround(team.board.transform.position, Vector3.forward, angle);
        // Resetting the rotation keeps the position text upright while it stays at its rotated
        // position.
        positionBG.transform.eulerAngles = Vector3.zero;
        // The flash colors are the team color times 1.2 and that result times 0.6, which is about
        // 0.72 of the team color.
        coverFlashColors[0] = MUtils.multiplied(teamColor, 1.2f);
        coverFlashColors[1] = MUtils.multiplied(coverFlashColors[0], 0.6f);
        fill.transform.parent.GetComponent<Image>().color = teamColor;
        pawnColor.color = teamColor;
        text.color = teamColor;
        RectTransform chanceContainer = transform.Find("ChanceMeter").GetComponent<RectTransform>();
        GameObject chanceSample = chanceContainer.Find("Image").gameObject;
        if (team.board.gameLogic.chancesEnabled())
        {
            int chances = team.board.gameLogic.maxChances;
            chanceFills = new Image[chances];
            // One copy of the sample image is made per allowed chance, so maxChances 3 gives three
            // fills.
            for (int i = 0; i < chances; i++)
            {
                RectTransform chance = GameObject.Instantiate(chanceSample, chanceContainer).GetComponent<RectTransform>();
                chanceFills[i] = chance.Find("Fill").GetComponent<Image>();
                chanceFills[i].color = MUtils.multiplied(teamColor, 0.9f);
            }
        }
        // The sample is destroyed whether or not copies were made, so only the clones remain in
        // the meter.
        GameObject.Destroy(chanceSample.gameObject);
    }

    void Update()
    {
        if (team == null)
        {
            return;
        }
        // When it is not this team's turn, the cover and current marker move a flashSpeed *
        // deltaTime share of the way toward clear each frame.
        if (team.board.current != team.index)
        {
            cover.color = Color.Lerp(cover.color, Color.clear, flashSpeed * Time.deltaTime);
            currentDisplay.color = Color.Lerp(currentDisplay.color, Color.clear, flashSpeed * Time.deltaTime);
            image.material = null;
            if (fill.enabled)
                fill.enabled = false;
        }
        else
        {
            // PingPong cycles the cover between the two flash colors; with flashSpeed 3, a full
            // cycle takes 2/3 of a second.
            cover.color = Color.Lerp(coverFlashColors[0], coverFlashColors[1], Mathf.PingPong(Time.time * flashSpeed, 1));
            currentDisplay.color = Color.Lerp(currentDisplay.color, Color.white, flashSpeed * Time.deltaTime);
            image.material = myMaterial;
            if (team.board.gameLogic.gameType == GameType.OnlineMultiplayer)
            {

                if (!fill.enabled)
                {
                    fill.enabled = true;
                }
                float turnProgress = team.board.timeLeftProgress();
                // A progress of -1 skips the timer update and leaves the fill as it was.
                if (turnProgress.Equals(-1))
                    return;
                // From 0.7 progress on, the fill flashes between red and dark red; a progress of
                // 0.25 leaves a 0.75 fill in the normal color.
                if (turnProgress >= 0.7f)
                {
                    fill.color = Color.Lerp(timerFlashColors[1], timerFlashColors[2], Mathf.PingPong(Time.time * speed, 1));
                }
                else
                {
                    fill.color = timerFlashColors[0];
                }
                fill.fillAmount = 1 - turnProgress;
            }
        }
    }

    private Color[] coverFlashColors = new Color[2];

    /// <summary>
    /// Index 0 is the normal timer color; indices 1 and 2 are the late-turn flash pair.
    /// </summary>
    private Color[] timerFlashColors = new Color[] {new Color(0.6f, 0.29f, 1), Color.red, MUtils.multiplied(Color.red, 0.5f) };

    public string playerName = "";

    public void openPlayerUI()
    {
        if (team.board.gameLogic.gameType != GameType.OnlineMultiplayer || GameObject.FindObjectOfType<PlayerInfoDisplay>() != null)
        {
            return;
        }
        string uuid = team.teamInfo.uuid;
        // The local player's info comes from myInfo; other players are looked up in the game's
        // players by uuid.
        PlayerInfo info = uuid == PlayerInfo.myInfo.uuid ? PlayerInfo.myInfo : team.board.gameLogic.players[uuid];
        PlayerInfoDisplay.displayInfo(info, PlayerInfoDisplayType.Regular);
    }

    public void showMessage(string message)
    {
        Text bubbleText = speechBubble.transform.GetChild(0).GetComponent<Text>();
        bubbleText.text = message;
        RectTransform rt = speechBubble.GetComponent<RectTransform>();
        // The bubble's width follows the text's preferred width plus 20 units of padding.
        rt.sizeDelta = new Vector2((bubbleText.preferredWidth + 20), rt.sizeDelta.y);
        // messageTimeout shows the bubble and hides it again four seconds later.
        StartCoroutine(messageTimeout());
    }

    public void setName(string uName, string eText)
    {
        playerName = uName;
        // The extra text goes on a second line in smaller, tinted rich text.
        text.text = uName + "<color=#a09cff><size=14>\n" + eText + "</size></color>";
    }

    public void setPositionText(int i)
    {
        string str;
        switch (i)
        {
            case 1:
                str = "1st";
                break;
            case 2:
                str = "2nd";
                break;
            case 3:
                str = "3rd";
                break;
            // Any value other than 1, 2 or 3 shows 4th.
            default:
                str = "4th";
                break;
        }
        positionBG.color = Color.white;
        positionBG.transform.GetChild(0).GetComponent<TextMesh>().text = str;
    }

    IEnumerator messageTimeout()
    {
        speechBubble.SetActive(true);
        yield return new WaitForSeconds(4);
        speechBubble.SetActive(false);
    }

    public void showWin()
    {
        crown.SetActive(true);
    }

    public void updateChances()
    {
        int curChances = team.chances;
        for (int i = 0; i < chanceFills.Length; i++)
        {
            // The first curChances fills stay visible: with three fills and one chance left, only
            // index 0 is shown.
            chanceFills[i].enabled = i < curChances;
        }
    }


}
