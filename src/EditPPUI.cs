/*
 * Lets the player pick a new profile picture, either one of the built-in avatars or their Facebook
 * picture, and saves the choice when editing ends. Start builds the avatar toggles and makes
 * editProfilePicture run each time the section opens; that clears the pending choice and syncs the
 * toggles to the current picture. Toggle clicks and useFBPicture both write the shared ppUrl
 * field. endEditingProfilePicture sends ppUrl to the server and refreshes the player's picture
 * only when ppUrl is non-empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class EditPPUI : MonoBehaviour
{

    /// <summary>
    /// Pending picture choice. It holds "ppIndex" plus an avatar index, or a Facebook picture URL;
    /// empty means there is nothing to save.
    /// </summary>
    string ppUrl = "";

    public Image profilePictureDisplay;

    public Toggle avatarPrefab;
    public Transform content;
    public GameObject fbConnectButton;

    UIAnimator editProfileSection;
    Toggle[] toggles;

    // Use this for initialization
    void Start()
    {

        editProfileSection = transform.Find("EditProfile").GetComponent<UIAnimator>();

        editProfileSection.willOpenCallback = editProfilePicture;
        toggles = makeToggles(this.avatarPrefab, this.content, onEditAvatar);


    }

    /// <summary>
    /// Builds toggles for every avatar image except the last two: 10 images give 8 toggles, for
    /// indices 0 to 7. The prefab is destroyed at the end, so each prefab can be passed in only
    /// once.
    /// </summary>
    public static Toggle[] makeToggles(Toggle prefab, Transform parent, ChangedAvatar changedAvatar)
    {
        Toggle[] toggles = new Toggle[PPLoader.loader.avatarImages.Length - 2];

        for (int i = 0; i < toggles.Length; i++)
        {
            Toggle toggle = Instantiate(prefab, parent);
            toggle.transform.Find("ImageMask").Find("ProfilePicture").GetComponent<Image>().sprite = PPLoader.loader.avatarImages[i];

            // A copy of i, so each listener reports its own index; all closures share the loop
            // variable itself.
            int currentIndex = i;

            toggle.onValueChanged.AddListener(delegate (bool isOn)
            {
                // Switching off is ignored, so only the newly selected toggle reports a change.
                if (!isOn) return;

                SoundManager.manager.playButtonClickSfx();
                changedAvatar(currentIndex);
            });

            toggles[i] = toggle;
        }
        Destroy(prefab.gameObject);
        return toggles;
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Set while editProfilePicture changes isOn from code, so the callbacks this fires don't
    /// overwrite the display or the pending choice.
    /// </summary>
    bool ignoreToggleClick = false;
    void onEditAvatar(int _imageIndex)
    {
        if (ignoreToggleClick) return;
        profilePictureDisplay.sprite = PPLoader.loader.avatarImages[_imageIndex];
        ppUrl = "ppIndex" + _imageIndex;
    }

    public void useFBPicture()
    {
        if (!FB.IsLoggedIn) return;

        FB.API("/me?fields=name", HttpMethod.POST, (response) =>
        {
            if (!string.IsNullOrEmpty(response.Error))
            {
                Debug.Log("FB Error: " + response.Error);
                AlertPopup.showErrorAlert("ERROR", "ERROR IN OBTAINING PROFILE PICTURE");
                return;
            }

            string fbId = (string)response.ResultDictionary["id"];
            // ppUrl is set before the download completes, so ending the edit early still saves the
            // Facebook picture.
            this.ppUrl = Utils.ppUrlForFBUser(fbId);

            PPLoader.loader.download(ppUrl, (img) =>
            {

                this.profilePictureDisplay.sprite = img;

            });
        });
    }

    public void endEditingProfilePicture()
    {
        editProfileSection.close();
        UniAds.shared.hideAd("banner");
        // Nothing is sent when no choice was made, because editProfilePicture cleared ppUrl on
        // opening.
        if (!string.IsNullOrEmpty(this.ppUrl))
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["pp_url"] = this.ppUrl;
            LBClient.universal.setCustomErrorHandles();

            LBClient.universal.sendData("update_pp", parameters);

            PlayerInfo.myInfo.profilePicture = null;
            PlayerInfo.myInfo.profilePictureUrl = this.ppUrl;
            PlayerInfo.myInfo.downloadPP();

            FindObjectOfType<MainUI>().SetInfoForEditProfile();
            Debug.Log("updated profile picture");
        }
    }

    public void editProfilePicture()
    {
        UniAds.shared.showAd("banner", AdShowParameters.TopBanner);
        fbConnectButton.SetActive(FB.IsLoggedIn);
        this.ppUrl = "";
        this.profilePictureDisplay.sprite = PlayerInfo.myInfo.profilePicture;

        // If the index matches no toggle position, every toggle ends up off.
        int index = PPLoader.loader.indexOf(this.profilePictureDisplay.sprite);
        ignoreToggleClick = true;
        for (int i = 0; i < toggles.Length; i++)
        {
            toggles[i].isOn = i == index;
        }
        ignoreToggleClick = false;
    }


}
