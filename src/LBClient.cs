/*
 * Exchanges newline-delimited JSON with the game server over one TCP socket, matching replies and
 * pushes to requests and running the mapped handlers on the main thread. sendData makes sure a
 * connection exists, records a Pending entry listing the reply names it awaits, and writes one
 * line. A background reader parses each incoming line, removes the earliest Pending entry that
 * lists the line's function, and posts dispatch through Threading. A 250 ms timer fails expired
 * entries with TimeoutError, and a lost socket fails the rest with ConnectFailed. A generation
 * counter makes events from a replaced socket do nothing, and each new connection first re-sends
 * the stored auth as a silent info_request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The outcome of a request. OK, Success and LB_OK are one value; the negative ones arise in the
/// client, the positive ones are the server's refusals (its "result" number).
/// </summary>
public enum LBClientResult
{
    OK = 0,
    Success = OK,
    LB_OK = OK,

    ConnectFailed = -1,
    TimeoutError = -2,
    SendError = -3,

    /// <summary>
    /// received casts the server's number straight to this type, so a value not listed here still
    /// reaches handlers and shows as "Unknown error (n)" in textForError.
    /// </summary>
    BadRequest = 1,
    BadAuth = 2,
    NameTaken = 3,
    InvalidName = 4,
    NoSuchPlayer = 5,
    NoSuchRoom = 6,
    RoomFull = 7,
    NotEnoughCoins = 8,
    BuddyLimit = 9,
    SocialIdTaken = 10,
    NotAllowed = 11,
    PurchaseRefused = 12,
    ServerError = 13
}

/// <summary>
/// Receives a reply or push (or a failure) for one function name, on the main thread.
/// </summary>
public delegate void LBResponseHandler(LBClientResult result, JObject param);

/// <summary>
/// The game's client for its server: TCP to LUDO_SERVER (host:port, default localhost:7777), one JSON
/// object a line. Sends {"function", "params"}; reads {"function", "result", "params"} on a background
/// thread and hands each to the handler mapped for its function on the main thread (Threading).
/// </summary>
public class LBClient
{
    /// <summary>
    /// A shared instance created when the type initialises; nothing in this class stops other
    /// instances from being created.
    /// </summary>
    public static LBClient universal = new LBClient();

    /// <summary>
    /// These defaults hold until loadPowerupCosts reads the prefs, which readInfo writes from every
    /// successful info reply.
    /// </summary>
    public static int hnPowerupCost = 100;
    public static int immunityPowerupCost = 100;

    /// <summary>Seconds a reply may take before its handler gets TimeoutError.</summary>
    public static float timeoutSeconds = 10f;
    /// <summary>
    /// Bounds the blocking wait in tryConnect, so a caller such as sendData can stall for up to
    /// five seconds.
    /// </summary>
    const int connectTimeoutMilliseconds = 5000;

    /// <summary>
    /// Set only by readInfo, after a successful info reply has been loaded.
    /// </summary>
    public bool didInitialSetup = false;
    public bool needsToUpdateUsage = false;
    public bool autoPilotHumanTeam = false;

    // The function names whose replies come under another name; room messages reply as "room".
    static readonly Dictionary<string, string[]> repliesFor = new Dictionary<string, string[]>
    {
        { "check_registration", new[] { "check_registration", "info_request" } },
        { "send_buddy_request", new[] { "buddies" } },
        { "accept_buddy_request", new[] { "buddies" } },
        { "reject_buddy_request", new[] { "buddies" } },
        { "remove_buddy", new[] { "buddies" } },
        { "make_match", new[] { "room" } },
        { "create_room", new[] { "room" } },
        { "join_room", new[] { "room" } },
        { "challenge", new[] { "room" } },
    };
    // Sent without an answer to wait for.
    static readonly HashSet<string> noReply = new HashSet<string> { "update_pp", "update_usage", "challenge_reject" };
    /// <summary>
    /// For these requests sendData adds an "fb_friends" array of the keys of
    /// BuddiesUI.fbFriendList, but only when that list is not empty.
    /// </summary>
    static readonly HashSet<string> withFriends = new HashSet<string> { "register", "check_registration", "info_request", "connect_fb", "buddies" };

    /// <summary>
    /// One request still awaiting its answer; any name in replies matches it, and replies[0] names
    /// the handler that is told of a timeout or lost connection.
    /// </summary>
    class Pending
    {
        public string[] replies;
        public DateTime deadline;
        /// <summary>
        /// A snapshot of customErrorHandles taken when the request was sent; the silent auth entry
        /// leaves it null.
        /// </summary>
        public HashSet<LBClientResult> customHandles;
        public bool silent;     // the auth sent again after a reconnect: nobody waits for it
    }

    /// <summary>
    /// sync guards handlers, pending, customErrorHandles and the socket fields; connectLock
    /// serialises connecting and closing and is always taken before sync; writeLock keeps lines
    /// from two threads from interleaving.
    /// </summary>
    readonly object sync = new object();
    readonly object connectLock = new object();
    readonly object writeLock = new object();

    Dictionary<string, LBResponseHandler> handlers = new Dictionary<string, LBResponseHandler>();
    List<Pending> pending = new List<Pending>();
    HashSet<LBClientResult> customErrorHandles = new HashSet<LBClientResult>();

    TcpClient client;
    StreamWriter writer;
    /// <summary>
    /// Raised by every connect and close; the reader thread and writeLine capture it, so
    /// connectionLost for a socket that is already replaced returns at once.
    /// </summary>
    int generation = 0;
    /// <summary>
    /// Volatile because isConnected reads it from any thread without taking a lock.
    /// </summary>
    volatile bool connected = false;
    System.Threading.Timer timeoutTimer;

    string authUUID;
    string authKey;
    /// <summary>
    /// Set by registerPlayer and checkFBRegistration; readInfo moves it into authKey, so a refused
    /// registration never replaces the stored key.
    /// </summary>
    string pendingKey;      // the key of a registration (or social sign-in) until its info arrives

    public bool isConnected
    {
        get { return connected; }
    }

    public void mapResponseFor(string function, LBResponseHandler handler)
    {
        lock (sync)
        {
            // Each function name has one handler, and a later mapping replaces the earlier one.
            handlers[function] = handler;
        }
    }

    /// <summary>
    /// The results named here reach their handlers without the default error alert, for every request
    /// from now until the next call (no arguments: every failure shows the alert).
    /// </summary>
    public void setCustomErrorHandles(params LBClientResult[] results)
    {
        lock (sync)
        {
            // A new set replaces the old one instead of being changed, so the snapshots held by
            // requests already sent keep the handles they started with; null counts as no handles.
            customErrorHandles = new HashSet<LBClientResult>(results ?? new LBClientResult[0]);
        }
    }

    public void setAuth(string uuid, string key)
    {
        authUUID = uuid;
        authKey = key;
    }

    // CONNECTION

    /// <summary>
    /// Connects (blocking) unless already connected; inBackground when called off the main thread.
    /// A failure shows the default alert unless ConnectFailed is a custom handle.
    /// </summary>
    public void connect(bool inBackground)
    {
        // Returns at once when already connected, so the alert below appears only after a real
        // failed attempt.
        if (tryConnect()) return;
        HashSet<LBClientResult> custom;
        // Snapshot taken now because the alert runs later on the main thread, after the handles
        // may have changed.
        lock (sync) custom = customErrorHandles;
        post(() =>
        {
            if (!custom.Contains(LBClientResult.ConnectFailed))
                showDefaultAlert(LBClientResult.ConnectFailed, "");
        });
    }

    bool tryConnect()
    {
        lock (connectLock)
        {
            if (connected) return true;
            // Any earlier socket is closed first; its generation bump makes that socket's reader
            // exit without failing the new requests.
            closeSocket();

            string host = "localhost";
            int port = 7777;
            string address = Environment.GetEnvironmentVariable("LUDO_SERVER");
            if (!string.IsNullOrEmpty(address))
            {
                int colon = address.LastIndexOf(':');
                if (colon > 0)
                {
                    host = address.Substring(0, colon);
                    int.TryParse(address.Substring(colon + 1), out port);
                }
                else host = address;
            }

            TcpClient newClient = new TcpClient();
            try
            {
                // A timeout is thrown as an exception so it takes the same path as a refused
                // connection; GetBaseException unwraps the exception that Wait wraps around the
                // failure.
                if (!newClient.ConnectAsync(host, port).Wait(connectTimeoutMilliseconds))
                    throw new IOException("connect timed out");
            }
            catch (Exception e)
            {
                Debug.Log("LBClient: could not connect to " + host + ":" + port + ": " + e.GetBaseException().Message);
                newClient.Dispose();
                return false;
            }

            NetworkStream stream = newClient.GetStream();
            StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
            int gen;
            lock (sync)
            {
                client = newClient;
                writer = new StreamWriter(stream, new UTF8Encoding(false));
                // The reader thread is given this generation so its later connectionLost call is
                // only acted on while this socket is still current.
                gen = ++generation;
                connected = true;
                // The timer is created once and keeps running across reconnects, checking every
                // pending request four times a second.
                if (timeoutTimer == null)
                    timeoutTimer = new System.Threading.Timer(_ => checkTimeouts(), null, 250, 250);
            }

            // A background thread, so a blocked ReadLine does not keep the process running.
            System.Threading.Thread thread = new System.Threading.Thread(() => readLoop(reader, gen));
            thread.IsBackground = true;
            thread.Name = "LBClient reader";
            thread.Start();

            // The same player again after a reconnect: the auth goes first, its reply is not handed on.
            if (authUUID != null && authKey != null)
            {
                JObject auth = new JObject { ["uuid"] = authUUID, ["key"] = authKey };
                // The entry is added before the write so that a quick reply finds it. Being
                // silent, it is never failed or passed to a handler; handleMessage only logs a
                // refusal.
                Pending p = new Pending { replies = new[] { "info_request" }, silent = true, deadline = deadline() };
                lock (sync) pending.Add(p);
                // A failed write has already run connectionLost, which clears this entry without
                // telling anyone; tryConnect then reports the connection as failed.
                if (!writeLine("info_request", auth))
                {
                    lock (sync) pending.Remove(p);
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Closes the connection on purpose: nothing waiting is told.
    /// </summary>
    public void close()
    {
        lock (connectLock)
        {
            lock (sync)
            {
                // Requests that are waiting are dropped before closing, so they get neither a
                // timeout nor a ConnectFailed; the generation bump in closeSocket also silences
                // the reader.
                pending.Clear();
            }
            closeSocket();
        }
    }

    void closeSocket()
    {
        lock (sync)
        {
            // Makes the running reader's connectionLost, and any writeLine failure still under
            // way, return without effect.
            generation++;
            connected = false;
            if (client != null)
            {
                try { client.Close(); } catch (Exception) { }
            }
            client = null;
            writer = null;
        }
    }

    // SENDING

    public void sendData(string function, Dictionary<string, object> parameters = null)
    {
        // A room message goes under the room's UUID and is answered (to everyone) as "room".
        bool roomMessage = parameters != null && parameters.ContainsKey("room_function");
        // For example "make_match" waits for ["room"], "buddies" waits for ["buddies"], and
        // "update_pp" or a room message waits for nothing. Without replies, failures go to the
        // function's own handler, or to "room" for room messages.
        string[] replies = null;
        if (!roomMessage && !noReply.Contains(function))
        {
            if (!repliesFor.TryGetValue(function, out replies))
                replies = new[] { function };
        }
        string handlerName = roomMessage ? "room" : (replies != null ? replies[0] : function);

        HashSet<LBClientResult> custom;
        lock (sync) custom = customErrorHandles;

        // Without a connection, the request's handler gets ConnectFailed, with the alert unless it
        // is a custom handle.
        if (!tryConnect())
        {
            fail(handlerName, LBClientResult.ConnectFailed, custom);
            return;
        }

        Pending p = null;
        if (replies != null)
        {
            // Recorded before writing so that a reply arriving before writeLine returns can still
            // be matched.
            p = new Pending { replies = replies, customHandles = custom, deadline = deadline() };
            lock (sync) pending.Add(p);
        }

        JObject json = parameters == null ? new JObject() : JObject.FromObject(parameters);
        // The server learns the player's social friends (for its playing_fb lists) from the client.
        if (withFriends.Contains(function) && BuddiesUI.fbFriendList.Count > 0)
            json["fb_friends"] = new JArray(new List<string>(BuddiesUI.fbFriendList.Keys));
        // writeLine has already removed p and run connectionLost, so the Remove here only matters
        // when the writer was null; the handler then gets SendError.
        if (!writeLine(function, json, p))
        {
            if (p != null)
            {
                lock (sync) pending.Remove(p);
            }
            fail(handlerName, LBClientResult.SendError, custom);
        }
    }

    bool writeLine(string function, JObject parameters, Pending sent = null)
    {
        JObject message = new JObject { ["function"] = function, ["params"] = parameters };
        // Formatting.None keeps the message on one line, which the reader's line-by-line framing
        // relies on.
        string line = message.ToString(Formatting.None);
        int gen;
        StreamWriter w;
        lock (sync)
        {
            // The writer is read under sync, but writing happens under writeLock alone, so a slow
            // send does not hold up dispatch or timeout bookkeeping.
            w = writer;
            gen = generation;
        }
        // The writer is null when the socket was closed after tryConnect; this returns false
        // without marking the connection lost.
        if (w == null) return false;
        try
        {
            lock (writeLock)
            {
                w.Write(line);
                w.Write('\n');
                w.Flush();
            }
            return true;
        }
        catch (Exception e)
        {
            Debug.Log("LBClient: send failed: " + e.Message);
            lock (sync) pending.Remove(sent);     // its handler gets SendError, not also ConnectFailed
            // Uses the generation read before the write, so a failure on an old socket leaves a
            // newer connection alone.
            connectionLost(gen);
            return false;
        }
    }

    static DateTime deadline()
    {
        // timeoutSeconds is read when a request is sent, so changing it affects only later
        // requests.
        return DateTime.UtcNow.AddSeconds(timeoutSeconds);
    }

    // READING (background thread)

    void readLoop(StreamReader reader, int gen)
    {
        try
        {
            string line;
            // ReadLine returns null when the server closes the stream. Any exception, including a
            // line that received cannot parse, also ends the loop, and both paths end in
            // connectionLost.
            while ((line = reader.ReadLine()) != null)
            {
                received(line);
            }
        }
        catch (Exception)
        {
        }
        connectionLost(gen);
    }

    void received(string line)
    {
        JObject message = JObject.Parse(line);
        string function = (string)message["function"];
        LBClientResult result = (LBClientResult)(int)message["result"];
        JObject parameters = (JObject)message["params"];

        Pending p = null;
        HashSet<LBClientResult> custom;
        lock (sync)
        {
            // Find takes the earliest match, so two requests both awaiting "room" get their
            // answers in the order they were sent. A line with no match is handled as a push using
            // the current custom handles.
            p = pending.Find(x => Array.IndexOf(x.replies, function) >= 0);
            if (p != null) pending.Remove(p);
            custom = p != null ? p.customHandles : customErrorHandles;
        }

        // p is passed along so handleMessage can recognise the silent re-auth reply.
        post(() => handleMessage(function, result, parameters, p, custom));
    }

    void connectionLost(int gen)
    {
        List<Pending> lost;
        lock (sync)
        {
            // A stale generation means this socket was already replaced or closed on purpose.
            if (gen != generation) return;
            connected = false;
            lost = new List<Pending>(pending);
            pending.Clear();
        }
        Debug.Log("LBClient: connection lost");
        foreach (Pending p in lost)
        {
            // Each request that was waiting gets ConnectFailed through its first reply name; the
            // silent auth is skipped.
            if (!p.silent) fail(p.replies[0], LBClientResult.ConnectFailed, p.customHandles);
        }
    }

    /// <summary>
    /// Runs on a timer thread; expired entries are removed under the lock and failed outside it,
    /// since fail only posts work.
    /// </summary>
    void checkTimeouts()
    {
        List<Pending> expired = new List<Pending>();
        lock (sync)
        {
            DateTime now = DateTime.UtcNow;
            foreach (Pending p in pending)
            {
                if (p.deadline <= now) expired.Add(p);
            }
            foreach (Pending p in expired) pending.Remove(p);
        }
        foreach (Pending p in expired)
        {
            // A reply that arrives after this no longer matches any entry and is dispatched as a
            // push.
            if (!p.silent) fail(p.replies[0], LBClientResult.TimeoutError, p.customHandles);
        }
    }

    // DISPATCH (main thread)

    static void post(Task task)
    {
        // Without Threading, replies and failures are only logged and no handler runs.
        if (Threading.threading == null)
        {
            Debug.Log("LBClient: no Threading to hand a reply to the main thread");
            return;
        }
        Threading.threading.addForegroundTask(task);
    }

    void fail(string handlerName, LBClientResult result, HashSet<LBClientResult> custom)
    {
        post(() =>
        {
            // A null set, from a silent or unmatched entry, means the alert always shows.
            if (custom == null || !custom.Contains(result))
                showDefaultAlert(result, "");
            // Failures arising in the client give the handler an empty object, never null.
            callHandler(handlerName, result, new JObject());
        });
    }

    void handleMessage(string function, LBClientResult result, JObject parameters, Pending p, HashSet<LBClientResult> custom)
    {
        // The reply to the auth re-sent on reconnect gets no alert, loads no info and calls no
        // handler.
        if (p != null && p.silent)
        {
            if (result != LBClientResult.OK)
                Debug.Log("LBClient: auth after reconnect refused: " + textForError(result, ""));
            return;
        }

        if (result != LBClientResult.OK)
        {
            if (custom == null || !custom.Contains(result))
                showDefaultAlert(result, (string)parameters["message"]);
        }
        else if (function == "info_request")
        {
            readInfo(parameters);
        }
        else if (function == "challenge")
        {
            showChallenge(parameters);
        }

        // The handler runs for refusals as well as successes, so it has to check result.
        callHandler(function, result, parameters);
    }

    void callHandler(string function, LBClientResult result, JObject parameters)
    {
        LBResponseHandler handler;
        // Looked up under sync because mapResponseFor may run on another thread.
        lock (sync) handlers.TryGetValue(function, out handler);
        if (handler != null)
            handler(result, parameters);
    }

    void showDefaultAlert(LBClientResult result, string message)
    {
        AlertPopup.showErrorAlert("ERROR!", textForError(result, message));
    }

    public string textForError(LBClientResult result, string message)
    {
        // A non-empty server message always wins over the built-in text.
        if (!string.IsNullOrEmpty(message)) return message;
        switch (result)
        {
            case LBClientResult.OK: return "Success";
            case LBClientResult.ConnectFailed: return "Could not connect to the server. Please check your internet connection.";
            case LBClientResult.TimeoutError: return "The server took too long to answer. Please check your internet connection.";
            case LBClientResult.SendError: return "Could not send to the server. Please check your internet connection.";
            case LBClientResult.BadRequest: return "The server did not understand the request.";
            case LBClientResult.BadAuth: return "Your login is not valid. Please log in again.";
            case LBClientResult.NameTaken: return "That username is already taken!";
            case LBClientResult.InvalidName: return "Username should be 4 to 15 characters!";
            case LBClientResult.NoSuchPlayer: return "No such player.";
            case LBClientResult.NoSuchRoom: return "No such room. Please check the code.";
            case LBClientResult.RoomFull: return "That room is full.";
            case LBClientResult.NotEnoughCoins: return "You do not have enough coins!";
            case LBClientResult.BuddyLimit: return "The buddy list is full!";
            case LBClientResult.SocialIdTaken: return "This Facebook account is already connected to another player.";
            case LBClientResult.NotAllowed: return "That is not allowed right now.";
            case LBClientResult.PurchaseRefused: return "The purchase could not be verified.";
            case LBClientResult.ServerError: return "The server had an error. Please try again.";
            default: return "Unknown error (" + (int)result + ")";
        }
    }

    // INFO

    void readInfo(JObject info)
    {
        Ranks.load(info["ranks"]);
        BetTierData.load(info["bet_tiers"]);
        PlayerInfo.myInfo = new PlayerInfo(info["info"]);
        BuddiesUI.setBuddies((JObject)info["buddies"]);
        MiscPlayerData.load((JObject)info["misc"]);
        OnlinePlayers.load((JObject)info["online"]);
        JToken powerups = info["powerups"];
        // The costs go into prefs first, and loadPowerupCosts then reads them back into the static
        // fields.
        Utils.prefs.set("hn_powerup_cost", powerups.Value<int>("higher_numbers"));
        Utils.prefs.set("immunity_powerup_cost", powerups.Value<int>("immunity"));
        loadPowerupCosts();

        // Storing the uuid, and the promoted key, lets a later reconnect re-authenticate this
        // player automatically.
        authUUID = PlayerInfo.myInfo.uuid;
        if (pendingKey != null)
        {
            authKey = pendingKey;
            pendingKey = null;
        }
        didInitialSetup = true;

        // The popup is shown only when "daily_reward" is an object and a DailyReward exists in the
        // scene.
        if (info["daily_reward"] is JObject reward)
        {
            DailyReward dailyReward = UnityEngine.Object.FindObjectOfType<DailyReward>();
            if (dailyReward != null) dailyReward.show(reward);
        }
    }

    void showChallenge(JObject parameters)
    {
        // The popup template comes from MainUI first, then GameUI. With neither, the challenge is
        // dropped without a popup, though handleMessage still calls the "challenge" handler.
        ChallengePopupUI template = null;
        MainUI mainUI = UnityEngine.Object.FindObjectOfType<MainUI>();
        if (mainUI != null)
        {
            template = mainUI.challengePopupUI;
        }
        else
        {
            GameUI gameUI = UnityEngine.Object.FindObjectOfType<GameUI>();
            if (gameUI != null) template = gameUI.challengePopupUI;
        }
        if (template == null) return;

        ChallengePopupUI popup = template.show();
        popup.roomUUID = (string)parameters["roomUUID"];
        popup.challengerUUID = (string)parameters["from"];
        popup.entryCoins = parameters.Value<uint>("entry");
        popup.refreshUi();
        UIAnimator animator = popup.GetComponent<UIAnimator>();
        if (animator != null) animator.open();
        else popup.gameObject.SetActive(true);
    }

    // REQUESTS

    public void requestInfo()
    {
        // Offline wins go first, so the info reply already counts them.
        checkToUpdateOfflineUsage();
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // The stored auth is sent as it is, null if setAuth never ran and no info has arrived.
        parameters["uuid"] = authUUID;
        parameters["key"] = authKey;
        sendData("info_request", parameters);
    }

    public void registerPlayer(string username, string key, string fbToken, string ppUrl)
    {
        // The key becomes authKey only when a successful info reply follows.
        pendingKey = key;
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters["username"] = username;
        parameters["key"] = key;
        parameters["fb_token"] = fbToken;
        parameters["pp_url"] = ppUrl;
        sendData("register", parameters);
    }

    public void checkFBRegistration(string fbToken, string key)
    {
        pendingKey = key;
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters["fb_token"] = fbToken;
        parameters["key"] = key;
        sendData("check_registration", parameters);
    }

    public void connectPlayerToFB(string fbToken)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters["fb_token"] = fbToken;
        sendData("connect_fb", parameters);
    }

    public void requestBuddies()
    {
        sendData("buddies");
    }

    public void loadPowerupCosts()
    {
        // The current static value is the default, so a missing pref leaves the cost unchanged.
        hnPowerupCost = Utils.prefs.get<int>("hn_powerup_cost", hnPowerupCost);
        immunityPowerupCost = Utils.prefs.get<int>("immunity_powerup_cost", immunityPowerupCost);
    }

    /// <summary>
    /// Sends the games won against the computer while offline (LudoGame counts them in the pref
    /// "cg_games_won", each worth the 250 coins it added locally), then clears the count.
    /// </summary>
    public void checkToUpdateOfflineUsage()
    {
        // For example, 3 games won send cg_games_won 3 and coins 750.
        int gamesWon = Utils.prefs.get<int>("cg_games_won", 0);
        // The count is kept for later when offline; this method never opens a connection itself.
        if (gamesWon <= 0 || !isConnected) return;
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters["cg_games_won"] = gamesWon;
        parameters["coins"] = gamesWon * 250;
        sendData("update_usage", parameters);
        // update_usage awaits no reply, so the only check is whether the connection survived the
        // write; if it dropped, the count stays to be sent next time.
        if (isConnected)
            Utils.prefs.set("cg_games_won", 0);
    }
}
