// This is a stand-in for the game's server: it answers the game's client (src/LBClient.cs) over TCP on
// loopback, one JSON object a line, and keeps its players in memory for as long as it runs.
// Client to server: {"function": NAME, "params": {...}}; a room message has the room's code as NAME and
// "room_function" in params. Server to client: {"function": NAME, "result": N, "params": {...}}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LudoServerStub
{
    /// <summary>The "result" of every reply; the same numbers as LBClientResult in src/LBClient.cs.</summary>
    public enum Result
    {
        OK = 0, BadRequest = 1, BadAuth = 2, NameTaken = 3, InvalidName = 4, NoSuchPlayer = 5, NoSuchRoom = 6,
        RoomFull = 7, NotEnoughCoins = 8, BuddyLimit = 9, SocialIdTaken = 10, NotAllowed = 11, PurchaseRefused = 12,
        ServerError = 13
    }

    class Player
    {
        public string uuid, key, fbId, ppUrl = "";
        public long coins = LudoServer.StartCoins, wins, losses, coinsWon;
        public int spinsLeft = LudoServer.MaxSpins, adsLeft = LudoServer.MaxAds;
        public DateTime spinEnd, adEnd, lastLoginDay;
        public bool twoX = false;   // the 2x-coins purchase; billing is unpaid here
        public List<string> buddies = new List<string>(), pending = new List<string>(), sent = new List<string>();
        public List<string> fbFriends = new List<string>();
        public Conn conn;
        public Room room;
    }

    class Conn
    {
        public TcpClient tcp;
        public StreamWriter writer;
        public Player player;
        public long usage;   // offline coins sent before this connection's auth (LBClient.requestInfo sends them first)

        public void Send(string function, Result result, JObject ps)
        {
            var msg = new JObject { ["function"] = function, ["result"] = (int)result, ["params"] = ps ?? new JObject() };
            try { lock (this) { writer.Write(msg.ToString(Formatting.None) + "\n"); writer.Flush(); } }
            catch (Exception) { try { tcp.Close(); } catch (Exception) { } }
        }
    }

    class Seat
    {
        public Player player;
        public int seat, chances = LudoServer.MaxChances;
        public int[] steps = { -1, -1, -1, -1 }, immune = new int[4];
        public bool playing = true;
    }

    class Room
    {
        public string code, kind, challenged;   // kind: "regular", "friends" or "challenge"
        public int tier, size, startCount, roll, nextPlace = 1;
        public List<Player> members = new List<Player>();   // who gets the room's pushes
        public List<Seat> seats = new List<Seat>();          // every seat of a started match
        public DateTime? startAt;
        public bool started;
        public Player current;
        public DateTime turnStart;
        public Seat SeatOf(Player p) { return seats.FirstOrDefault(s => s.player == p); }
    }

    public class LudoServer
    {
        public const int StartCoins = 1000, MaxBuddies = 10, MaxSpins = 3, SpinHours = 4, MaxAds = 5, AdHours = 2;
        public const int HigherNumbersCost = 50, ImmunityCost = 100, MaxChances = 5, ImmunityRolls = 5;
        public const int HomeSteps = 56, SharedSteps = 50, SeatOffset = 13, GameTypeOnline = 2;
        /// <summary>Seconds a player has to roll or move before losing a chance.</summary>
        public float TurnTimeout = 30;
        /// <summary>Seconds between a room filling up and its match starting (lets the clients load the board).</summary>
        public float StartDelay = 1;
        public bool Verbose;

        readonly object gate = new object();
        readonly Dictionary<string, Player> players = new Dictionary<string, Player>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        readonly List<Conn> conns = new List<Conn>();
        readonly JArray ranks;
        readonly JObject tiers;
        readonly Random rng = new Random();
        TcpListener listener;
        Timer timer;   // held so the timer is not collected
        int port;

        public LudoServer(int port = 0)
        {
            this.port = port;
            string dir = Path.GetDirectoryName(typeof(LudoServer).Assembly.Location);
            ranks = JArray.Parse(File.ReadAllText(Path.Combine(dir, "ranks.json")));
            tiers = JObject.Parse(File.ReadAllText(Path.Combine(dir, "bettiers.json")));
        }

        public int Port { get { return port; } }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "LudoServer accept" }.Start();
            timer = new Timer(_ => Tick(), null, 200, 200);
        }

        /// <summary>For tests: the next info_request of every player counts as the first login of a day.</summary>
        public void NewDay()
        {
            lock (gate) foreach (var p in players.Values) p.lastLoginDay = default(DateTime);
        }

        void Log(string s) { if (Verbose) Console.WriteLine(s); }

        // CONNECTIONS

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); } catch (Exception) { return; }
                var c = new Conn { tcp = tcp, writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) };
                lock (gate) conns.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true, Name = "LudoServer client" }.Start();
            }
        }

        void Serve(Conn c)
        {
            try
            {
                var reader = new StreamReader(c.tcp.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Log("<- " + line);
                    JObject msg = JObject.Parse(line);
                    string fn = (string)msg["function"];
                    var ps = (JObject)msg["params"];
                    lock (gate)
                    {
                        try { Handle(c, fn, ps); }
                        catch (Exception e)
                        {
                            Log("error in " + fn + ": " + e);
                            c.Send(ps["room_function"] != null ? "room" : fn, Result.ServerError, null);
                        }
                    }
                }
            }
            catch (Exception) { }
            lock (gate) Disconnected(c);
        }

        void Disconnected(Conn c)
        {
            conns.Remove(c);
            var p = c.player;
            if (p == null || p.conn != c) return;
            p.conn = null;
            // A waiting room loses a player who goes away; a started match keeps the seat for a reconnect.
            if (p.room != null && !p.room.started) QuitRoom(p);
        }

        void Tick()
        {
            lock (gate)
            {
                var now = DateTime.UtcNow;
                foreach (var r in rooms.Values.ToList())
                {
                    if (!r.started && r.startAt != null && now >= r.startAt) StartMatch(r);
                    else if (r.started && r.current != null && (now - r.turnStart).TotalSeconds > TurnTimeout)
                    {
                        var s = r.SeatOf(r.current);
                        s.chances--;
                        Broadcast(r, "chance_refresh", new JObject { ["uuid"] = s.player.uuid, ["chances"] = s.chances });
                        if (s.chances <= 0) Out(r, s);
                        else NextTurn(r, false);
                    }
                }
            }
        }

        // DISPATCH

        void Handle(Conn c, string fn, JObject ps)
        {
            switch (fn)
            {
                case "register": Register(c, ps); return;
                case "check_registration": CheckRegistration(c, ps); return;
                case "info_request": InfoRequest(c, ps); return;
            }
            var p = c.player;
            if (p == null && fn == "update_usage") { c.usage += (long)ps["coins"]; return; }
            if (p == null) { c.Send(ps["room_function"] != null ? "room" : fn, Result.BadAuth, null); return; }
            if (ps["fb_friends"] is JArray friends) p.fbFriends = friends.Select(t => (string)t).ToList();
            switch (fn)
            {
                case "connect_fb": ConnectFB(p, ps); return;
                case "update_pp": p.ppUrl = (string)ps["pp_url"] ?? ""; return;
                case "update_usage": p.coins += (long)ps["coins"]; return;
                case "buddies": SendBuddies(p, Result.OK); return;
                case "search": Search(p, ps); return;
                case "send_buddy_request":
                case "accept_buddy_request":
                case "reject_buddy_request":
                case "remove_buddy": BuddyChange(p, fn, ps); return;
                case "leaderboard":
                    Reply(p, fn, Result.OK, new JObject { ["global"] = new JArray(Ranked().Take(50).Select(Record)) });
                    return;
                case "spin": Spin(p); return;
                case "watched_ad": WatchedAd(p); return;
                case "transaction": Reply(p, fn, Result.PurchaseRefused, new JObject { ["id"] = ps["id"], ["message"] = "Billing is unpaid here: the purchase was refused." }); return;
                case "make_match": MakeMatch(p, ps); return;
                case "create_room": CreateRoom(p, ps); return;
                case "challenge": Challenge(p, ps); return;
                case "join_room": JoinRoom(p, ps); return;
                case "challenge_reject": ChallengeReject(p, ps); return;
            }
            if (ps["room_function"] != null) { RoomMessage(p, fn, (string)ps["room_function"], ps); return; }
            c.Send(fn, Result.BadRequest, null);
        }

        void Reply(Player p, string fn, Result r, JObject ps) { p.conn?.Send(fn, r, ps); }

        void RoomError(Player p, string rf, Result r)
        {
            Reply(p, "room", r, new JObject { ["room_function"] = rf });
        }

        void SendRoom(Player p, string rf, JObject ps)
        {
            var o = (JObject)ps.DeepClone();
            o["room_function"] = rf;
            Reply(p, "room", Result.OK, o);
        }

        void Broadcast(Room r, string rf, JObject ps, Player except = null)
        {
            foreach (var m in r.members.ToList()) if (m != except) SendRoom(m, rf, ps);
        }

        // ACCOUNTS

        static string SocialId(JObject ps)
        {
            string token = (string)ps["fb_token"];
            return token != null && token.StartsWith("fbtoken:") && token.Length > 8 ? token.Substring(8) : null;
        }

        Player BySocial(string id) { return id == null ? null : players.Values.FirstOrDefault(p => p.fbId == id); }

        Player Lookup(JToken uuid)
        {
            return uuid != null && players.TryGetValue((string)uuid ?? "", out var p) ? p : null;
        }

        void Attach(Conn c, Player p, JObject ps)
        {
            if (p.conn != null && p.conn != c) p.conn.player = null;
            p.conn = c;
            c.player = p;
            p.coins += c.usage;
            c.usage = 0;
            // The social friends are only the ids this client sent since it signed in.
            p.fbFriends = ps["fb_friends"] is JArray friends ? friends.Select(t => (string)t).ToList() : new List<string>();
        }

        void Register(Conn c, JObject ps)
        {
            string name = (string)ps["username"] ?? "", key = (string)ps["key"];
            string fb = SocialId(ps);
            Result r = Result.OK;
            if (name.Length < 4 || name.Length > 15 || name.Trim() != name) r = Result.InvalidName;
            else if (players.ContainsKey(name)) r = Result.NameTaken;
            else if (BySocial(fb) != null) r = Result.SocialIdTaken;
            if (r != Result.OK) { c.Send("register", r, null); return; }

            var p = new Player { uuid = name, key = key, fbId = fb, ppUrl = (string)ps["pp_url"] ?? "" };
            players[name] = p;
            Attach(c, p, ps);
            c.Send("register", Result.OK, new JObject { ["uuid"] = name });
            SendInfo(p);
        }

        void CheckRegistration(Conn c, JObject ps)
        {
            string fb = SocialId(ps);
            var p = BySocial(fb);
            if (fb == null) { c.Send("check_registration", Result.BadAuth, null); return; }
            if (p == null) { c.Send("check_registration", Result.OK, new JObject()); return; }
            // A known social account signs in with the new key: only the info goes back.
            if (!string.IsNullOrEmpty((string)ps["key"])) p.key = (string)ps["key"];
            Attach(c, p, ps);
            SendInfo(p);
        }

        void InfoRequest(Conn c, JObject ps)
        {
            var p = ps["uuid"] == null ? c.player : Lookup(ps["uuid"]);
            if (p == null || (ps["uuid"] != null && p.key != (string)ps["key"])) { c.Send("info_request", Result.BadAuth, null); return; }
            Attach(c, p, ps);
            SendInfo(p);
        }

        void SendInfo(Player p)
        {
            Refill(p);
            var info = new JObject
            {
                ["info"] = Record(p),
                ["ranks"] = ranks,
                ["bet_tiers"] = tiers,
                ["buddies"] = BuddyLists(p),
                ["misc"] = new JObject
                {
                    ["spins_left"] = p.spinsLeft, ["max_spins"] = MaxSpins, ["spin_end"] = Unix(p.spinEnd), ["spin_hours"] = SpinHours,
                    ["ads_left"] = p.adsLeft, ["max_ads"] = MaxAds, ["ad_end"] = Unix(p.adEnd), ["ad_hours"] = AdHours,
                    ["two_x"] = p.twoX, ["ads_enabled"] = true
                },
                ["online"] = new JObject
                {
                    ["local"] = conns.Count, ["online"] = rooms.Values.Sum(r => r.members.Count), ["offline"] = conns.Count,
                    ["friends"] = p.buddies.Count(b => players.TryGetValue(b, out var q) && q.conn != null)
                },
                ["powerups"] = new JObject { ["higher_numbers"] = HigherNumbersCost, ["immunity"] = ImmunityCost }
            };
            // The record above holds the coins before the reward: the client adds the reward itself.
            if (p.lastLoginDay != DateTime.UtcNow.Date)
            {
                p.lastLoginDay = DateTime.UtcNow.Date;
                int daily = (int)RankOf(p.wins)[3];
                p.coins += daily;
                info["daily_reward"] = new JObject { ["coins"] = daily };
            }
            Reply(p, "info_request", Result.OK, info);
        }

        void ConnectFB(Player p, JObject ps)
        {
            string fb = SocialId(ps);
            var other = BySocial(fb);
            if (fb == null) Reply(p, "connect_fb", Result.BadAuth, null);
            else if (other != null && other != p) Reply(p, "connect_fb", Result.SocialIdTaken, null);
            else { p.fbId = fb; Reply(p, "connect_fb", Result.OK, new JObject()); }
        }

        static long Unix(DateTime t) { return t == default(DateTime) ? 0 : new DateTimeOffset(t, TimeSpan.Zero).ToUnixTimeSeconds(); }

        /// <summary>The record the client reads: [uuid, coins, wins, losses, coins_won, leaderboard_position, pp_url].</summary>
        JArray Record(Player p)
        {
            return new JArray(p.uuid, p.coins, p.wins, p.losses, p.coinsWon, Ranked().IndexOf(p) + 1, p.ppUrl);
        }

        JArray Records(IEnumerable<string> uuids)
        {
            return new JArray(uuids.Where(players.ContainsKey).Select(u => Record(players[u])));
        }

        List<Player> Ranked()
        {
            return players.Values.OrderByDescending(p => p.coinsWon).ThenByDescending(p => p.wins)
                .ThenBy(p => p.uuid, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>[name, wins_needed, multiplier, daily_coins, [ad_rewards...]] of the highest rank reached.</summary>
        JArray RankOf(long wins)
        {
            return (JArray)ranks.Last(r => (long)r[1] <= wins || r == ranks[0]);
        }

        void AddWin(Player p, long coins)
        {
            var before = RankOf(p.wins);
            p.wins++;
            p.coins += coins;
            p.coinsWon += coins;
            var after = RankOf(p.wins);
            if (after != before) p.coins += (long)after[3];   // the rank-up grants the new rank's daily coins
        }

        // BUDDIES

        JObject BuddyLists(Player p)
        {
            var j = new JObject
            {
                ["list"] = Records(p.buddies), ["pending"] = Records(p.pending), ["sent"] = Records(p.sent), ["max_buddies"] = MaxBuddies
            };
            if (p.fbFriends.Count > 0)
            {
                var playing = new JArray();
                var non = new JArray();
                foreach (var id in p.fbFriends)
                {
                    var q = BySocial(id);
                    if (q == null) non.Add(id);
                    else if (q != p) { var rec = Record(q); rec.Add(id); playing.Add(rec); }
                }
                j["playing_fb"] = playing;
                j["non_playing_fb"] = non;
            }
            return j;
        }

        void SendBuddies(Player p, Result r)
        {
            Reply(p, "buddies", r, r == Result.OK ? BuddyLists(p) : null);
        }

        void BuddyChange(Player p, string fn, JObject ps)
        {
            var q = Lookup(ps["uuid"]);
            if (q == null || q == p) { SendBuddies(p, Result.NoSuchPlayer); return; }
            if (fn == "send_buddy_request" && !p.buddies.Contains(q.uuid))
            {
                if (p.buddies.Count >= MaxBuddies || q.buddies.Count >= MaxBuddies) { SendBuddies(p, Result.BuddyLimit); return; }
                if (p.pending.Contains(q.uuid)) MakeBuddies(p, q);
                else if (!p.sent.Contains(q.uuid)) { p.sent.Add(q.uuid); q.pending.Add(p.uuid); }
            }
            else if (fn == "accept_buddy_request")
            {
                if (!p.pending.Contains(q.uuid)) { SendBuddies(p, Result.NoSuchPlayer); return; }
                if (p.buddies.Count >= MaxBuddies || q.buddies.Count >= MaxBuddies) { SendBuddies(p, Result.BuddyLimit); return; }
                MakeBuddies(p, q);
            }
            else if (fn == "reject_buddy_request") { p.pending.Remove(q.uuid); q.sent.Remove(p.uuid); }
            else if (fn == "remove_buddy") { p.buddies.Remove(q.uuid); q.buddies.Remove(p.uuid); }
            SendBuddies(p, Result.OK);
            SendBuddies(q, Result.OK);
        }

        void MakeBuddies(Player p, Player q)
        {
            p.pending.Remove(q.uuid); p.sent.Remove(q.uuid); q.pending.Remove(p.uuid); q.sent.Remove(p.uuid);
            if (!p.buddies.Contains(q.uuid)) p.buddies.Add(q.uuid);
            if (!q.buddies.Contains(p.uuid)) q.buddies.Add(p.uuid);
        }

        void Search(Player p, JObject ps)
        {
            string s = (string)ps["search_str"] ?? "";
            var found = players.Values.Where(q => q != p && q.uuid.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0).Take(20);
            Reply(p, "search", Result.OK, new JObject { ["players"] = new JArray(found.Select(Record)) });
        }

        // COINS

        void Refill(Player p)
        {
            var now = DateTime.UtcNow;
            if (p.spinEnd != default(DateTime) && now >= p.spinEnd) { p.spinsLeft = MaxSpins; p.spinEnd = default(DateTime); }
            if (p.adEnd != default(DateTime) && now >= p.adEnd) { p.adsLeft = MaxAds; p.adEnd = default(DateTime); }
        }

        void Spin(Player p)
        {
            Refill(p);
            if (p.spinsLeft <= 0) { Reply(p, "spin", Result.NotAllowed, new JObject { ["message"] = "No spins left: wait for the timer." }); return; }
            int d1 = rng.Next(1, 7), d2 = rng.Next(1, 7);
            p.coins += d1 * d2 * (long)RankOf(p.wins)[2] * (p.twoX ? 2 : 1);
            p.spinsLeft--;
            p.spinEnd = DateTime.UtcNow.AddHours(SpinHours);   // every spin starts the refill countdown again
            Reply(p, "spin", Result.OK, new JObject { ["die1"] = d1, ["die2"] = d2 });
        }

        void WatchedAd(Player p)
        {
            Refill(p);
            if (p.adsLeft <= 0) { Reply(p, "watched_ad", Result.NotAllowed, new JObject { ["message"] = "No more ads for now: wait for the timer." }); return; }
            var rewards = (JArray)RankOf(p.wins)[4];
            long coins = (long)rewards[Math.Min(MaxAds - p.adsLeft, rewards.Count - 1)] * (p.twoX ? 2 : 1);
            p.coins += coins;
            if (--p.adsLeft == 0) p.adEnd = DateTime.UtcNow.AddHours(AdHours);
            Reply(p, "watched_ad", Result.OK, new JObject { ["coins"] = coins });
        }

        // ROOMS

        JObject Tier(int tier) { return tiers[tier.ToString()] as JObject; }

        long Entry(int tier) { return (long)Tier(tier)["entry"]; }

        long Prize(Room r, int place)
        {
            var list = Tier(r.tier)[r.startCount.ToString()] as JArray;
            long coins = list != null && place - 1 < list.Count ? (long)list[place - 1] : 0;
            return r.kind == "challenge" ? coins * 2 : coins;
        }

        Room NewRoom(string kind, int tier, int size)
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ";
            string code;
            do code = new string(Enumerable.Range(0, 5).Select(_ => letters[rng.Next(letters.Length)]).ToArray());
            while (rooms.ContainsKey(code));
            var r = new Room { code = code, kind = kind, tier = tier, size = size };
            rooms[code] = r;
            return r;
        }

        /// <summary>Checks the tier and the player's coins; on a refusal tells the player and returns false.</summary>
        bool CanEnter(Player p, string rf, int tier, int factor)
        {
            if (p.coins < Entry(tier) * factor) { RoomError(p, rf, Result.NotEnoughCoins); return false; }
            if (p.room != null) QuitRoom(p);
            return true;
        }

        void Join(Room r, Player p)
        {
            var others = r.members.ToList();
            r.members.Add(p);
            p.room = r;
            SendRoom(p, "room_started", new JObject { ["roomUUID"] = r.code, ["players"] = new JArray(others.Select(Record)) });
            foreach (var o in others) SendRoom(o, "new_player", new JObject { ["player"] = Record(p) });
            if (r.members.Count >= r.size) r.startAt = DateTime.UtcNow.AddSeconds(StartDelay);
        }

        void MakeMatch(Player p, JObject ps)
        {
            int n = (int?)ps["players"] ?? 2, tier = (int?)ps["bettier"] ?? 0;
            if (!CanEnter(p, "make_match", tier, 1)) return;
            var r = rooms.Values.FirstOrDefault(x => x.kind == "regular" && !x.started && x.tier == tier && x.size == n && x.members.Count < n)
                ?? NewRoom("regular", tier, n);
            Join(r, p);
        }

        void CreateRoom(Player p, JObject ps)
        {
            int tier = (int?)ps["bettier"] ?? 0;
            if (!CanEnter(p, "create_room", tier, 1)) return;
            Join(NewRoom("friends", tier, 4), p);
        }

        void Challenge(Player p, JObject ps)
        {
            int tier = (int?)ps["bettier"] ?? 0;
            var q = Lookup(ps["challengedUUID"]);
            if (q == null || q == p) { RoomError(p, "challenge", Result.NoSuchPlayer); return; }
            if (!CanEnter(p, "challenge", tier, 2)) return;
            var r = NewRoom("challenge", tier, 2);
            r.challenged = q.uuid;
            Join(r, p);
            if (q.conn == null || (q.room != null && q.room.started))
            {
                // Nobody there to ask (offline or in a match): the challenger is told as if rejected.
                SendRoom(p, "challenge_reject", new JObject { ["from_uuid"] = q.uuid });
                EndRoom(r);
            }
            else Reply(q, "challenge", Result.OK, new JObject { ["roomUUID"] = r.code, ["from"] = p.uuid, ["entry"] = Entry(tier) * 2 });
        }

        void JoinRoom(Player p, JObject ps)
        {
            string code = ((string)ps["roomUUID"] ?? "").Trim().ToUpperInvariant();
            if (!rooms.TryGetValue(code, out var r) || r.started || r.members.Contains(p)
                || (r.kind == "challenge" && !string.Equals(r.challenged, p.uuid, StringComparison.OrdinalIgnoreCase)))
            { RoomError(p, "join_room", Result.NoSuchRoom); return; }
            if (r.members.Count >= r.size) { RoomError(p, "join_room", Result.RoomFull); return; }
            if (!CanEnter(p, "join_room", r.tier, r.kind == "challenge" ? 2 : 1)) return;
            Join(r, p);
        }

        void ChallengeReject(Player p, JObject ps)
        {
            if (!rooms.TryGetValue((string)ps["roomUUID"] ?? "", out var r) || r.kind != "challenge" || r.started) return;
            Broadcast(r, "challenge_reject", new JObject { ["from_uuid"] = p.uuid });
            EndRoom(r);
        }

        void EndRoom(Room r)
        {
            rooms.Remove(r.code);
            foreach (var m in r.members) if (m.room == r) m.room = null;
            r.current = null;
        }

        void QuitRoom(Player p)
        {
            var r = p.room;
            if (r == null) return;
            r.members.Remove(p);
            p.room = null;
            if (!r.started)
            {
                Broadcast(r, "quit", new JObject { ["player"] = p.uuid });
                r.startAt = null;
                if (r.members.Count == 0 || r.kind == "challenge") EndRoom(r);
                return;
            }
            var s = r.SeatOf(p);
            if (s.playing)
            {
                Broadcast(r, "quit", new JObject { ["player"] = p.uuid });
                Out(r, s);
            }
            if (r.members.Count == 0) EndRoom(r);
        }

        void RoomMessage(Player p, string code, string rf, JObject ps)
        {
            rooms.TryGetValue(code, out var r);
            if (rf == "quit") { if (r != null && p.room == r) QuitRoom(p); return; }   // a late quit after the end is fine
            if (r == null && (rf == "rolled_die" || rf == "move_pawn")) return;   // so is a late roll or move: the match ended under it
            if (r == null || p.room != r) { RoomError(p, rf, Result.NoSuchRoom); return; }
            if (rf == "start_match")
            {
                if (!r.started && r.kind == "friends" && r.members.Count >= 2) StartMatch(r);
                return;
            }
            if (!r.started) return;   // game messages before the start are dropped
            var s = r.SeatOf(p);
            int index = (int?)ps["index"] ?? 0;
            switch (rf)
            {
                case "rolled_die": Roll(r, s, (int?)ps["number"] ?? 0); break;
                case "move_pawn": Move(r, s, index); break;
                case "sync": SendSync(r, p); break;
                case "text_message":
                    long cost = (long)ps["cost"];
                    if (p.coins < cost) break;
                    p.coins -= cost;
                    Broadcast(r, rf, new JObject { ["uuid"] = p.uuid, ["message"] = (string)ps["message"] ?? "" });
                    break;
                case "activate_higher_numbers":
                case "activate_immunity":
                    bool immunity = rf == "activate_immunity";
                    long price = immunity ? ImmunityCost : HigherNumbersCost;
                    if (p.coins < price || !s.playing || (immunity && (index < 0 || index > 3 || s.steps[index] < 0 || s.steps[index] >= HomeSteps))) break;
                    p.coins -= price;
                    if (immunity) s.immune[index] = ImmunityRolls;
                    Broadcast(r, rf, new JObject { ["uuid"] = p.uuid, ["index"] = index });
                    break;
                default: Log("unknown room function " + rf); break;
            }
        }

        // MATCH

        void StartMatch(Room r)
        {
            r.started = true;
            r.startAt = null;
            r.startCount = r.members.Count;
            int[] seatNumbers = r.startCount == 2 ? new[] { 0, 2 } : r.startCount == 3 ? new[] { 0, 1, 2 } : new[] { 0, 1, 2, 3 };
            long cost = Entry(r.tier) * (r.kind == "challenge" ? 2 : 1);
            var seatMap = new JObject();
            for (int i = 0; i < r.startCount; i++)
            {
                var m = r.members[i];
                r.seats.Add(new Seat { player = m, seat = seatNumbers[i] });
                m.coins = Math.Max(0, m.coins - cost);
                seatMap[m.uuid] = seatNumbers[i];
            }
            var game = new JObject { ["gametype"] = GameTypeOnline, ["roomUUID"] = r.code, ["timeout"] = TurnTimeout, ["players"] = seatMap };
            Broadcast(r, "start_match", new JObject { ["game"] = game });
            r.current = r.members[0];   // seat 0 plays first, as the client expects
            r.roll = 0;
            r.turnStart = DateTime.UtcNow;
        }

        /// <summary>The pawn's total after moving n, or -2 when it cannot move (-1 is the yard, 0 the start square).</summary>
        static int Target(int steps, int n)
        {
            if (steps < 0) return n == 6 ? 0 : -2;
            return steps < HomeSteps && steps + n <= HomeSteps ? steps + n : -2;
        }

        static bool Safe(int steps) { return steps % SeatOffset == 0 || steps % SeatOffset == 8; }

        void Roll(Room r, Seat s, int n)
        {
            if (s.player != r.current || r.roll != 0 || n < 1 || n > 6) return;
            for (int k = 0; k < 4; k++) if (s.immune[k] > 0) s.immune[k]--;
            Broadcast(r, "rolled_die", new JObject { ["uuid"] = s.player.uuid, ["number"] = n });
            if (s.steps.All(t => Target(t, n) == -2)) NextTurn(r, false);
            else { r.roll = n; r.turnStart = DateTime.UtcNow; }
        }

        void Move(Room r, Seat s, int index)
        {
            int n = r.roll;
            int to = index >= 0 && index < 4 && s.player == r.current && n > 0 ? Target(s.steps[index], n) : -2;
            if (to == -2) { SendSync(r, s.player); return; }   // not this player's move: show them the server's board
            s.steps[index] = to;
            r.roll = 0;
            bool captured = false;
            if (to <= SharedSteps && !Safe(to))
            {
                int square = (to + SeatOffset * s.seat) % 52;
                foreach (var o in r.seats)
                {
                    if (o == s || !o.playing) continue;
                    for (int k = 0; k < 4; k++)
                    {
                        int t = o.steps[k];
                        if (t >= 0 && t <= SharedSteps && (t + SeatOffset * o.seat) % 52 == square && o.immune[k] <= 0) { o.steps[k] = -1; captured = true; }
                    }
                }
            }
            Broadcast(r, "move_pawn", new JObject { ["uuid"] = s.player.uuid, ["index"] = index, ["total_steps"] = to });
            if (s.steps.All(t => t == HomeSteps))
            {
                Finish(r, s);
                if (!CheckEnd(r)) NextTurn(r, false);
                return;
            }
            NextTurn(r, n == 6 || captured || to == HomeSteps);
        }

        /// <summary>The seat's player takes the next free place, paid from the tier's table.</summary>
        void Finish(Room r, Seat s)
        {
            s.playing = false;
            int place = r.nextPlace++;
            long coins = Prize(r, place);
            if (coins > 0) AddWin(s.player, coins);
            else s.player.losses++;
            Broadcast(r, "player_finished", new JObject { ["uuid"] = s.player.uuid, ["position"] = place, ["coins"] = coins });
        }

        /// <summary>A player quits or runs out of chances: a loss, and the turn moves on.</summary>
        void Out(Room r, Seat s)
        {
            s.playing = false;
            s.player.losses++;
            if (!CheckEnd(r) && r.current == s.player) NextTurn(r, false);
        }

        /// <summary>With one player left, that one finishes; with none, the room closes. True when it ended.</summary>
        bool CheckEnd(Room r)
        {
            var left = r.seats.Where(x => x.playing).ToList();
            if (left.Count == 1) Finish(r, left[0]);
            if (left.Count > 1) return false;
            EndRoom(r);
            return true;
        }

        void NextTurn(Room r, bool repeat)
        {
            var s = r.SeatOf(r.current);
            if (!repeat || !s.playing)
            {
                for (int i = 1; i <= 4; i++)
                {
                    var next = r.seats.FirstOrDefault(x => x.playing && x.seat == (s.seat + i) % 4);
                    if (next != null) { r.current = next.player; break; }
                }
            }
            r.roll = 0;
            r.turnStart = DateTime.UtcNow;
            Broadcast(r, "set_current", new JObject { ["uuid"] = r.current.uuid });
        }

        void SendSync(Room r, Player p)
        {
            var o = new JObject { ["current"] = r.current?.uuid ?? "" };
            foreach (var s in r.seats) o[s.player.uuid] = new JArray(s.steps.Select(t => (object)t).Append(s.chances));
            SendRoom(p, "sync", o);
        }
    }
}
