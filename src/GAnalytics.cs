/// <summary>
/// Reports coin and buddy gains and spends to the analytics handler. Gains pass flag 1 and spends
/// pass flag 0, along with the resource name, amount and location. When no id is given it defaults
/// to the resource name plus the amount, for example "Coins50".
/// </summary>
public class GAnalytics
{
    public static void coinAddAnalytics(int amount, string location, string id = null)
    {
        if(id == null)
            id = "Coins" + amount;
        AnalyticsHandler.ResourceAnalytics(1, "Coins", amount, location, id);
    }

    public static void coinSubAnalytics(int amount, string location, string id = null)
    {
        if(id == null)
            id = "Coins" + amount;
        AnalyticsHandler.ResourceAnalytics(0, "Coins", amount, location, id);
    }

    public static void buddiesAddAnalytics(int amount, string location, string id = null)
    {
        if(id == null)
            id = "Buddies" + amount;
        AnalyticsHandler.ResourceAnalytics(1, "Buddies", amount, location, id);
    }

    public static void buddiesSubAnalytics(int amount, string location, string id = null)
    {
        if(id == null)
            id = "Buddies" + amount;
        AnalyticsHandler.ResourceAnalytics(0, "Buddies", amount, location, id);
    }
}
