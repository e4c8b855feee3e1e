/*
 * Backs the settings panel. It finds the music and sound toggles, restores their state from prefs
 * (on when nothing is stored), and mirrors that state into static flags other code can read.
 * Toggling saves 1 or 0, starts or stops the music loop, and shows an off marker on the toggle.
 * The panel also opens a feedback email and the privacy page, and logs the player out.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Facebook.Unity;
using System;

public class SettingsHandler : MonoBehaviour
{
    GameObject settingsPanel;
    Toggle music;
    Toggle sfx;
    GameObject musicOff;
    GameObject sfxOff;
    public static bool sfxToggle = false;
    public static bool musicToggle = false;
    public static bool surroundMode = true;
    // Start is called before the first frame update
    void Start()
    {
        settingsPanel = transform.Find("SettingsPanel").gameObject;
        music = settingsPanel.transform.Find("MusicToggle").GetComponent<Toggle>();
        sfx = settingsPanel.transform.Find("SfxToggle").GetComponent<Toggle>();
        musicOff = music.transform.GetChild(0).GetChild(0).gameObject;;
        sfxOff = sfx.transform.GetChild(0).GetChild(0).gameObject;;
        musicToggle = false;
        sfxToggle = false;

        music.isOn = Utils.prefs.get<int>("Music", 1) == 1;
        sfx.isOn = Utils.prefs.get<int>("Sfx", 1) == 1;
        musicToggle = music.isOn;
        musicOff.SetActive(!musicToggle);
        sfxToggle = sfx.isOn;
        sfxOff.SetActive(!sfxToggle);
    }

    public void SettingsOn()
    {
        AnalyticsHandler.LogEvent("SettingsPanel");
    }

    
    public void SettingsOff()
    {
        
    }

    /// <summary>
    /// Reads isOn rather than flipping the flag, so the toggle's own state stays the source of
    /// truth.
    /// </summary>
    public void MusicToggle()
    {
        musicToggle = music.isOn;
        setMusic(musicToggle);
        musicOff.SetActive(!musicToggle);
    }

    public void SfxToggle()
    {
        sfxToggle = sfx.isOn;
        setSfx(sfxToggle);
        sfxOff.SetActive(!sfxToggle);
    }

    void setMusic(bool value)
    {
        Utils.prefs.set("Music", value ? 1 : 0);
        if (value)
            SoundManager.manager.playMusic("GameMusicLoop");
        else
            SoundManager.manager.musicSound.Stop();
    }

    void setSfx(bool value)
    {
        Utils.prefs.set("Sfx", value ? 1 : 0);
    }

    public void SendEmail()
    {
        string email = "support@gamehelp.example";
        string subject = MyEscapeURL("Ludo One " + Application.platform+"("+Application.version+") Feedback");
        string body = MyEscapeURL("Please share your feedback below:");
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }

    public void Logout()
    { 
        // Stored identity, the in-memory player, the banner ad and the social login are all
        // cleared before the menu scene loads.
        Utils.prefs.set("playerUUID", null);
        Utils.prefs.set("playerKey", null);
        PlayerInfo.myInfo = null;
        UniAds.shared.hideAd("banner");
        if (FB.IsLoggedIn)
            FB.LogOut();
        SceneManager.LoadScene("menu");

    }

    string MyEscapeURL (string url)
    {
        // EscapeURL turns spaces into '+', which mail clients show literally in a mailto link, so
        // they are replaced with %20.
        return WWW.EscapeURL(url).Replace("+","%20");
    }

    public void terms()
    {
        Application.OpenURL("https://www.gamehelp.example/privacy-policy/");
    }
}
