/*
 * Small player slot that shows the picture and uuid of an assigned PlayerInfo and opens the full
 * profile popup when clicked. Awake caches the child references, set fills them and clear empties
 * them again.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoUI : MonoBehaviour
{

    public PlayerInfo playerInfo;

    private Image image;
    private Text text;
    private PPRepeater repeater;

    void Awake()
    {
        image = transform.Find("ImageMask").Find("ProfilePicture").GetComponent<Image>();
        text = transform.Find("Text").GetComponent<Text>();
        repeater = image.GetComponent<PPRepeater>();
        image.sprite = null;
        text.text = "";
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void open()
    {
        // Nothing opens for an empty slot or while another profile popup is already present.
        if (playerInfo == null || GameObject.FindObjectOfType<PlayerInfoDisplay>() != null)
        {
            return;
        }
        PlayerInfoDisplay.displayInfo(playerInfo, PlayerInfoDisplayType.Regular);
    }

    public void set(PlayerInfo info)
    {
        playerInfo = info;
        if (image == null || text == null)
        {
            // set can run before Awake has cached the child references, so it calls Awake itself
            // when they are missing.
            Awake();
        }
        info.setPicture(image);
        text.text = info.uuid;
        // Repeating on the picture is switched off while a player is shown and switched back on by
        // clear.
        repeater.disableRepeating();
    }

    public void clear()
    {
        playerInfo = null;
        image.sprite = null;
        text.text = "";
        repeater.enableRepeating();
    }
}
