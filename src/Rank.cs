using Newtonsoft.Json.Linq;

/// <summary>
/// One rank from the server's table: [name, wins_needed, multiplier, daily_coins, [ad_rewards...]];
/// number is its 1-based place in the table.
/// </summary>
public class Rank
{
    public int number;
    public int winsNeeded;
    public int multiplier;
    public int dailyCoins;
    public uint[] adRewards;

    string rankName;

    public Rank(int number, JToken json)
    {
        this.number = number;
        rankName = json[0].ToObject<string>();
        winsNeeded = json[1].ToObject<int>();
        multiplier = json[2].ToObject<int>();
        dailyCoins = json[3].ToObject<int>();
        adRewards = json[4].ToObject<uint[]>();
    }

    public Rank(int number, string name, int winsNeeded, int multiplier, int dailyCoins, uint[] adRewards)
    {
        this.number = number;
        rankName = name;
        this.winsNeeded = winsNeeded;
        this.multiplier = multiplier;
        this.dailyCoins = dailyCoins;
        this.adRewards = adRewards;
    }

    public string name()
    {
        return rankName;
    }
}
