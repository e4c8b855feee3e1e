using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

/// <summary>
/// One player as the server sends it: [uuid, coins, wins, losses, coins_won, leaderboard_position,
/// pp_url] (a playing social friend has its social id appended last, read by BuddiesUI.PlayerInfoFB).
/// </summary>
public class PlayerInfo
{
    public static PlayerInfo myInfo;

    public string uuid;
    public uint coins;
    public int wins;
    public int losses;
    public uint coinsWon;
    public int leaderboardPosition;
    public Rank rank;

    public Sprite profilePicture;
    public string profilePictureUrl;

    public PlayerInfo(JToken record)
    {
        JArray list = (JArray)record;
        uuid = list[0].ToObject<string>();
        coins = list[1].ToObject<uint>();
        wins = list[2].ToObject<int>();
        losses = list[3].ToObject<int>();
        coinsWon = list[4].ToObject<uint>();
        leaderboardPosition = list[5].ToObject<int>();
        profilePictureUrl = list.Count > 6 ? list[6].ToObject<string>() : "";
        computeRank();
    }

    /// <summary>
    /// The highest rank whose wins needed the player has reached (the first rank when none is loaded
    /// or reached).
    /// </summary>
    public void computeRank()
    {
        rank = Ranks.rankFor(wins);
    }

    /// <summary>
    /// Shows the picture in image now if it is loaded, or once the download completes.
    /// </summary>
    public void setPicture(Image image)
    {
        if (profilePicture != null)
        {
            image.sprite = profilePicture;
            return;
        }
        download((Sprite sprite) => { image.sprite = sprite; });
    }

    public void downloadPP()
    {
        download(null);
    }

    void download(System.Action<Sprite> then)
    {
        string url = string.IsNullOrEmpty(profilePictureUrl) ? "ppIndex0" : profilePictureUrl;
        PPLoader.loader.download(url, (Sprite sprite) =>
        {
            profilePicture = sprite;
            if (then != null) then(sprite);
        });
    }

    public void save(string key)
    {
        Utils.prefs.set(key, new JArray(uuid, coins, wins, losses, coinsWon, leaderboardPosition, profilePictureUrl));
    }
}
