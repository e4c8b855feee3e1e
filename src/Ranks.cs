using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The rank table, loaded from the server's info reply and kept in prefs like BetTierData.
/// </summary>
public static class Ranks
{
    public static Rank[] ranks;

    // Used only until a table is loaded, so a player always has a rank to show.
    static readonly Rank fallback = new Rank(1, "Beginner", 0, 1, 0, new uint[] { 0 });

    public static void tryLoadRanks()
    {
        JToken json = Utils.prefs.get<JToken>("ranks", null);
        if (json != null)
            load(json);
    }

    public static void load(JToken json)
    {
        List<Rank> list = new List<Rank>();
        foreach (JToken item in json)
        {
            list.Add(new Rank(list.Count + 1, item));
        }
        ranks = list.ToArray();
        Utils.prefs.set("ranks", json);
    }

    public static Rank rankFor(int wins)
    {
        if (ranks == null || ranks.Length == 0) return fallback;
        Rank found = ranks[0];
        foreach (Rank rank in ranks)
        {
            if (rank.winsNeeded <= wins) found = rank;
        }
        return found;
    }

    /// <summary>
    /// The next rank, or the same rank when it is the last.
    /// </summary>
    public static Rank rankAfter(Rank rank)
    {
        if (ranks == null || rank.number >= ranks.Length) return rank;
        return ranks[rank.number];
    }
}
