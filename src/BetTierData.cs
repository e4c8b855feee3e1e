/*
 * Holds each bet tier's entry fee and prize tables in a static map keyed by tier number. load
 * fills the map from a JSON object whose keys are tier numbers, then saves that JSON to prefs so
 * tryLoadData can restore it on a later run. Each tier's JSON gives an entry fee and one prize
 * array for each player count of 2, 3 and 4.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class BetTierData
{

    public static Dictionary<int, BetTierData> data = new Dictionary<int, BetTierData>();

    uint entryFee;
    /// <summary>
    /// Prize arrays by player count; index 0 is first place.
    /// </summary>
    Dictionary<int, uint[]> prizeMoney = new Dictionary<int, uint[]>();

    public BetTierData(JObject json)
    {
        entryFee = json.GetValue("entry").ToObject<uint>();
        int[] playerCounts = new int[]{2, 3, 4};
        foreach (int count in playerCounts)
        {
            prizeMoney[count] = json.GetValue(""+count).ToObject<uint[]>();
        }
    }

    public uint entryCoins()
    {
        return entryFee;
    }

    public uint coinsFor(int playerCount, int position) //position: 1, 2 and so on...
    {
        // Positions are 1-based. A missing player count or a position past the array, such as 4 in
        // a three-entry table, pays 0.
        if (!prizeMoney.ContainsKey(playerCount) || prizeMoney[playerCount].Length <= position - 1)
            return 0;
        return prizeMoney[playerCount][position - 1];
    }

    public static bool hasData()
    {
        return data.Count > 0;
    }

    public static void tryLoadData()
    {
        JToken json = Utils.prefs.get<JToken>("bet_data");
        if (json != null)
            load(json);
    }

    public static void load(JToken json)
    {
        Dictionary<string, JObject> allTiersJson = json.ToObject<Dictionary<string, JObject>>();
        foreach (var item in allTiersJson)
        {
            int key = Int32.Parse(item.Key);
            BetTierData value = new BetTierData(item.Value);
            // A later load overwrites tiers with the same key but keeps tiers that are absent from
            // the new JSON.
            data[key] = value;
        }
        //store
        Utils.prefs.set("bet_data", json);
    }


    public static byte betTierIncrementing(byte tier, int i)
    {
        // Byte arithmetic wraps, so stepping -1 from tier 0 gives 255. Unless that key exists the
        // tier stays put, as it does when stepping past the top tier.
        byte newTier = tier;
        newTier += (byte)i;
        if (!data.ContainsKey(newTier))
            return tier;
        return newTier;
    }

    public static BetTierData dataFor(int tier)
    {
        // The indexer throws for an unknown tier; hasData and betTierIncrementing are the guards
        // against that.
        return data[tier];
    }
}
