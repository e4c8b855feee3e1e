/*
 * Keeps the player's spin and ad counts, limits, timer end times, interval hours and two flags in
 * static fields, which start at zero, the current UTC time, 24 hours, false and true. load
 * replaces every one of them from a single JSON object. It turns the two end times from unix
 * seconds into UTC DateTime values through timeFrom.
 */
using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// The player's spin and ad allowances and purchases, filled from the info reply's "misc" object.
/// </summary>
public static class MiscPlayerData
{
    public static int spinsLeft = 0;
    public static int maxSpins = 0;
    public static DateTime spinTimerEndTime = DateTime.UtcNow;
    public static double spinIntervalHours = 24;

    public static int adsLeft = 0;
    public static int maxAds = 0;
    public static DateTime adWatchTimerEndTime = DateTime.UtcNow;
    public static double adIntervalHours = 24;

    public static bool is2xCoinEnabled = false;
    public static bool adsEnabled = true;

    public static void load(JObject json)
    {
        spinsLeft = json.Value<int>("spins_left");
        maxSpins = json.Value<int>("max_spins");
        spinTimerEndTime = timeFrom(json, "spin_end");
        spinIntervalHours = json.Value<double>("spin_hours");
        adsLeft = json.Value<int>("ads_left");
        maxAds = json.Value<int>("max_ads");
        adWatchTimerEndTime = timeFrom(json, "ad_end");
        adIntervalHours = json.Value<double>("ad_hours");
        is2xCoinEnabled = json.Value<bool>("two_x");
        adsEnabled = json.Value<bool>("ads_enabled");
    }

    /// <summary>
    /// A time is unix seconds (UTC).
    /// </summary>
    static DateTime timeFrom(JObject json, string key)
    {
        // The value is read as whole seconds since the Unix epoch, so 5400 becomes 1 hour 30
        // minutes past it, with the DateTime Kind set to Utc.
        return DateTimeOffset.FromUnixTimeSeconds(json.Value<long>(key)).UtcDateTime;
    }
}
