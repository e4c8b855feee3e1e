using Newtonsoft.Json.Linq;

/// <summary>
/// How many players each mode has, from the info reply's "online" object.
/// </summary>
public static class OnlinePlayers
{
    public static int localMultiplayer = 0;
    public static int onlineMultiplayer = 0;
    public static int offline = 0;
    public static int friends = 0;

    public static void load(JObject json)
    {
        localMultiplayer = json.Value<int>("local");
        onlineMultiplayer = json.Value<int>("online");
        offline = json.Value<int>("offline");
        friends = json.Value<int>("friends");
    }
}
