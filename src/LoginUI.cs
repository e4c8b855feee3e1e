/*
 * Runs first-time sign-in as a Facebook user or a guest, registers the player with the server and
 * stores the credentials. MainUI calls startLoginProcess, which finds the panels and routes the
 * info_request reply to gotInfo. The Facebook path logs in, makes a key, fetches friends and asks
 * the server to check the registration. On success, the check_registration handler opens the
 * registration section with the Facebook picture. Both paths end in continueButtonPressed, which
 * validates the username and sends it with the key, token and ppUrl. gotInfo then saves the uuid
 * and key for later launches.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;

/// <summary>
/// Decides how continueButtonPressed builds credentials: Guest gets a fresh key and no token, while
/// FB keeps what AuthCallback stored.
/// </summary>
public enum RegistrationType
{
    FB, Guest
}
    public class LoginUI : MonoBehaviour
    {

        public static readonly List<string> fbPerms = new List<string>() { "public_profile", "email", "user_friends" };

        string username = "";
        string fbId = null;
        string fbToken = null;
        /// <summary>
        /// Picture sent at registration: "ppIndex" plus an avatar index, or the Facebook picture
        /// URL.
        /// </summary>
        string ppUrl = "";
        public RegistrationType registrationType;
        /// <summary>
        /// Random key sent with the registration and saved as playerKey once the player info
        /// arrives.
        /// </summary>
        string key = null;

        public Image playerAvatarImage;

        public Toggle avatarPrefab;
        public Transform content;

        public Button backButton;
        GameObject loginPanel;
        UIAnimator loginSection;
        UIAnimator registrationSection;
        Toggle[] toggles;

        void Start()
        {

            if (!FB.IsInitialized)
            {
                FB.Init(InitCallback, OnHideUnity);
            }
            else
            {
                FB.ActivateApp();
            }

            toggles = EditPPUI.makeToggles(avatarPrefab, content, OnChangeAvatar);

            LBClient.universal.mapResponseFor("register", (result, param) =>
            {
                WorkingScreen.instance.hide();
            });

            // This handler uses loginSection and registrationSection, which only PanelInitializer
            // sets, so it relies on startLoginProcess having run first.
            LBClient.universal.mapResponseFor("check_registration", (result, param) =>
            {
                WorkingScreen.instance.hide();
                if (result != LBClientResult.OK) return;


                backButton.gameObject.SetActive(true);
                loginSection.close();
                registrationSection.open();

                // The Facebook picture is the default until the player picks an avatar.
                ppUrl = Utils.ppUrlForFBUser(fbId);

                PPLoader.loader.download(ppUrl, (Sprite sprite) =>
                {
                    playerAvatarImage.sprite = sprite;
                });

            });

        }

        private void InitCallback()
        {
            if (FB.IsLoggedIn)
            {
                FB.ActivateApp();
            }
            else
            {
                Debug.Log("Failed to Initialize the Facebook SDK");
            }
        }

        private void OnHideUnity(bool isGameShown)
        {
            // Stops game time while the Facebook overlay hides the game.
            Time.timeScale = isGameShown ? 1 : 0;
        }

        void PanelInitializer()
        {
            loginPanel = transform.Find("LoginPanel").gameObject;

            loginSection = loginPanel.transform.Find("LoginSection").GetComponent<UIAnimator>();
            registrationSection = loginPanel.transform.Find("RegistrationSection").GetComponent<UIAnimator>();

        }

        public void startLoginProcess()
        {

            LBClient.universal.mapResponseFor("info_request", gotInfo);
            PanelInitializer();
            loginPanel.SetActive(true);
            loginSection.open();

        }

        void Update()
        {


        }



        public void registerWithFB()
        {
            this.registrationType = RegistrationType.FB;
            FB.LogInWithReadPermissions(fbPerms, AuthCallback);
        }

        void AuthCallback(ILoginResult fbresult)
        {
            if (FB.IsLoggedIn)
            {
                Debug.Log("FB Login successful");
                this.fbId = fbresult.AccessToken.UserId;
                this.fbToken = fbresult.AccessToken.TokenString;
                // The key is made here, so the same key reaches both checkFBRegistration and,
                // later, registerPlayer.
                this.key = Utils.generateRandomKey();
                WorkingScreen.instance.show("WORKING...");

                if (!LBClient.universal.isConnected)
                {
                    LBClient.universal.connect(false);
                }

                // The registration check is sent only after the friend list has been fetched.
                BuddiesUI.getFBFriends(() =>
                {

                    LBClient.universal.setCustomErrorHandles();
                    LBClient.universal.checkFBRegistration(this.fbToken, this.key);
                });


            }
            else
            {
                AlertPopup.showErrorAlert("Login Failed!", fbresult.Error);
                Debug.Log("User login failed: " + fbresult.Error);
            }
        }

        public void FacebookGameRequest()
        {
            FB.AppRequest(
                "Hey! Come and play this awesome game!",
                null,
                null,
                null,
                null,
                "",
                "Ludo One",
                null
            );
        }

        public void registerAsGuest()
        {
            registrationType = RegistrationType.Guest;

            loginSection.close();
            registrationSection.open();

            // On first entry the first avatar becomes the default. Turning toggles[0] on fires its
            // listener, which calls OnChangeAvatar(0) and sets ppUrl.
            if (playerAvatarImage.sprite == null)
            {
                playerAvatarImage.sprite = PPLoader.loader.avatarImages[0];
                toggles[0].isOn = true;
            }
        }

        public void backButtonPressed()
        {
            registrationSection.transform.Find("InputField").GetComponent<InputField>().text = "";
            // Resets the picture and ppUrl to avatar 0, then leaves only the first toggle on.
            OnChangeAvatar(0);

            for (int i = 0; i < toggles.Length; i++)
            {
                toggles[i].isOn = i == 0;
            }


            registrationSection.close();
            loginSection.open();
        }

        public void setUsername(string txt)
        {
            this.username = txt;
        }

        public void continueButtonPressed()
        {

            // Accepts names of 4 to 15 characters; for example, "abc" is rejected and "abcd"
            // passes.
            if (this.username.Length < 4)
            {
                AlertPopup.showErrorAlert("ERROR", "Username should be at least 4 characters!");
                return;
            }

            if (this.username.Length > 15)
            {
                AlertPopup.showErrorAlert("ERROR", "Username should be at most 16 characters!");
                return;
            }

            // Each press creates a new guest key and drops any Facebook token.
            if (this.registrationType == RegistrationType.Guest)
            {
                this.key = Utils.generateRandomKey();

                this.fbToken = null;
            }

            if (!LBClient.universal.isConnected)
            {
                LBClient.universal.connect(false);
            }

            // gotInfo handles the server's info reply to the registration.
            LBClient.universal.mapResponseFor("info_request", gotInfo);

            LBClient.universal.registerPlayer(this.username, this.key, this.fbToken, ppUrl);


            WorkingScreen.instance.show("WORKING...");

        }

        void gotInfo(LBClientResult result, JObject param)
        {
            WorkingScreen.instance.hide();
            if (result != LBClientResult.OK)
            {
                return;
            }

            loginPanel.SetActive(false);

            // MainUI.Start reads these two values on later launches to skip the login.
            Utils.prefs.set("playerUUID", PlayerInfo.myInfo.uuid);
            Utils.prefs.set("playerKey", this.key);

            // Hands off to MainUI, which saves and shows the new player info.
            FindObjectOfType<MainUI>().onGotInfo();

        }

        public void OnChangeAvatar(int _imageIndex)
        {
            playerAvatarImage.sprite = PPLoader.loader.avatarImages[_imageIndex];
            // For example, index 3 gives "ppIndex3".
            ppUrl = "ppIndex" + _imageIndex;
        }
}
