// Stand-in for the game's server: every route the client calls, answered from what it has been sent and the server clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        static readonly Dictionary<string, Func<Server, JsonObject, JsonObject>> Routes = new Dictionary<string, Func<Server, JsonObject, JsonObject>>
        {
            ["players/session/start"] = (s, d) => s.SessionStart(d),
            ["players/session/resume"] = (s, d) => s.SessionResume(d),
            ["players/state/save"] = (s, d) => s.StateSave(d),
            ["players/data/notifsSaveToken"] = (s, d) => s.NotificationToken(d),
            ["players/data/saveFacebookToken"] = (s, d) => { s.NeedPlayer(d).FacebookToken = Need(d, "facebookToken"); return new JsonObject(); },
            ["players/friends/leaderboard"] = (s, d) => s.FriendsLeaderboard(d),
            ["players/friends/sendGift"] = (s, d) => s.SendGift(d),
            ["players/gift/get"] = (s, d) => new JsonObject { ["gift"] = s.PopAdminGift(s.NeedPlayer(d)) },
            ["players/codes/claim"] = (s, d) => s.CodeClaim(d),
            ["players/newsletter/assign"] = (s, d) => s.NewsletterAssign(d),
            ["players/newsletter/verify"] = (s, d) => s.NewsletterVerify(d),
            ["players/nickname/get"] = (s, d) => new JsonObject { ["nickname"] = s.FreeNickname() },
            ["players/albums/claim"] = (s, d) => s.AlbumClaim(d),
            ["players/event/join"] = (s, d) => s.EventJoin(d),
            ["players/event/score"] = (s, d) => s.EventScore(d),
            ["players/event/leaderboard2"] = (s, d) => s.EventLeaderboard(d),
            ["players/tournament/join"] = (s, d) => s.TournamentJoin(d),
            ["players/tournament/score"] = (s, d) => s.TournamentScore(d),
            ["players/tournament/leaderboard"] = (s, d) => s.TournamentLeaderboard(d),
            ["players/subscription/track"] = (s, d) => s.TrackSubscription(d),
        };

        Player PlayerOf(string id)
        {
            if (!S.Players.TryGetValue(id, out var p))
                S.Players[id] = p = new Player { ID = id, Created = Now, LastSeen = Now };
            return p;
        }

        /// <summary>The sender's player; an ID this server has not seen (e.g. after its data was lost) gets a new record.</summary>
        Player NeedPlayer(JsonObject d) => PlayerOf(Need(d, "playerID"));

        static JsonNode TryParse(string json)
        {
            try { return string.IsNullOrEmpty(json) ? null : JsonNode.Parse(json); } catch (JsonException) { return null; }
        }

        static bool Same(string a, string b) => !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        // ---- sessions ----

        JsonObject SessionStart(JsonObject d)
        {
            string id = Str(d, "playerID");
            if (string.IsNullOrEmpty(id))
                do id = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant(); while (S.Players.ContainsKey(id));
            var p = PlayerOf(id);
            p.DeviceID = Str(d, "deviceID") ?? p.DeviceID;
            p.Platform = Str(d, "platform") ?? p.Platform;
            p.Version = Str(d, "version") ?? p.Version;
            p.BuildID = Str(d, "buildID") ?? p.BuildID;
            p.SessionID = Str(d, "sessionID") ?? p.SessionID;
            p.LastSeen = Now;
            var r = new JsonObject { ["playerID"] = id, ["serverTimestamp"] = Now, ["tournamentsBlocked"] = p.TournamentsBlocked };
            if (d["timestamp"] != null) r["timeDifference"] = Now - Long(d, "timestamp");
            r["isObsolete"] = MinVersion != null && p.Version != null && CompareVersions(p.Version, MinVersion) < 0;
            if (MinVersion != null) r["minVersion"] = MinVersion;
            if (p.Restore != null) { r["restoreProgress"] = JsonNode.Parse(p.Restore); p.Restore = null; }
            var gift = PopAdminGift(p);
            if (gift != null) r["adminGift"] = gift;
            return r;
        }

        static int CompareVersions(string a, string b)
        {
            var x = a.Split('.'); var y = b.Split('.');
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int.TryParse(i < x.Length ? x[i] : "0", out int u); int.TryParse(i < y.Length ? y[i] : "0", out int v);
                if (u != v) return u.CompareTo(v);
            }
            return 0;
        }

        JsonObject SessionResume(JsonObject d)
        {
            if (!string.IsNullOrEmpty(Str(d, "playerID"))) NeedPlayer(d).LastSeen = Now;
            return new JsonObject { ["serverTimestamp"] = Now };
        }

        JsonNode PopAdminGift(Player p)
        {
            if (p.AdminGifts.Count == 0) return null;
            var g = JsonNode.Parse(p.AdminGifts[0]);
            p.AdminGifts.RemoveAt(0);
            return g;
        }

        JsonObject NotificationToken(JsonObject d)
        {
            string token = Need(d, "pnToken");
            bool known = !string.IsNullOrEmpty(Str(d, "playerID"));
            if (known) NeedPlayer(d).PushToken = token;
            return new JsonObject { ["saved"] = known };
        }

        // ---- saved games: one save per device and account; saves of the same account from other devices conflict ----

        JsonObject StateSave(JsonObject d)
        {
            var p = NeedPlayer(d);
            string fb = Str(d, "facebookID"), gc = Str(d, "gameCenterID"), dev = Str(d, "deviceID") ?? "", saveID = Need(d, "saveID"), game = Need(d, "gameData");
            if (!string.IsNullOrEmpty(fb)) p.FacebookID = fb;
            if (!string.IsNullOrEmpty(gc)) p.GameCenterID = gc;
            var nick = (TryParse(game) as JsonObject)?["nickname"]?.ToString();
            if (!string.IsNullOrEmpty(nick)) p.Nickname = nick;
            bool Linked(Save s) => s.PlayerID == p.ID || Same(fb, s.FacebookID) || Same(gc, s.GameCenterID);
            var others = S.Saves.Where(s => Linked(s) && s.SaveID != saveID && s.DeviceID != dev).ToList();
            var action = Str(d, "action");
            var r = new JsonObject { ["conflict"] = false, ["saved"] = false, ["loaded"] = false };
            if (action == "load")
            {
                var chosen = S.Saves.FirstOrDefault(s => Linked(s) && s.Hash == Str(d, "actionData")) ?? throw new GameError("The save to load was not found");
                S.Saves.RemoveAll(s => s != chosen && Linked(s));
                r["loaded"] = true;
                FileOf(r, chosen);
            }
            else if (action != "save" && others.Count > 0)
            {
                r["conflict"] = true;
                r["others"] = new JsonArray(others.Select(Conflicting).ToArray());
            }
            else
            {
                S.Saves.RemoveAll(s => (action == "save" && others.Contains(s)) || s.SaveID == saveID || (s.PlayerID == p.ID && s.DeviceID == dev));
                var save = new Save { PlayerID = p.ID, FacebookID = fb, GameCenterID = gc, DeviceID = dev, DeviceName = Str(d, "deviceName"), SaveID = saveID, Hash = MD5(game), GameData = game, Time = Now };
                S.Saves.Add(save);
                r["saved"] = true;
                FileOf(r, save);
            }
            return r;
        }

        static void FileOf(JsonObject r, Save s)
        {
            r["fileName"] = s.SaveID + ".json";
            r["filePath"] = $"saves/{s.PlayerID}/{s.SaveID}.json";
        }

        JsonNode Conflicting(Save s) => new JsonObject
        {
            ["id"] = s.PlayerID, ["facebookID"] = s.FacebookID, ["gameCenterID"] = s.GameCenterID, ["saveDeviceID"] = s.DeviceID,
            ["saveID"] = s.SaveID, ["hash"] = s.Hash, ["gameData"] = s.GameData, ["deviceName"] = s.DeviceName,
            ["nickname"] = (TryParse(s.GameData) as JsonObject)?["nickname"]?.ToString(), ["stats"] = Stats(s),
        };

        /// <summary>What the saved game data tells, in the fields the client's save card reads (the main location's, the player's, each boulder's and event's).</summary>
        static JsonObject Stats(Save s)
        {
            var g = TryParse(s?.GameData) as JsonObject;
            var st = Location(g);
            st["lastSeen"] = s?.Time ?? 0;
            if (g == null) return st;
            foreach (var (from, to) in new[] { ("gems", "gems"), ("metacurrency", "goldBars"), ("playerLevel", "playerLevel") })
                if (g[from] != null) st[to] = g[from].DeepClone();
            if (g["startDateTime"] is JsonValue sd && sd.TryGetValue(out DateTime start)) st["firstSeen"] = Unix(start);
            st["itemsPurchased"] = Items(g["itemDecorations"]?["itemStates"]).Count(i => i["purchased"]?.ToString() == "true");
            st["boulderStates"] = new JsonArray(Items(g["boulderState"]?["boulderStates"]).Select(b => (JsonNode)Location(b, ("boulderID", "boulderID"))).ToArray());
            st["eventsStates"] = new JsonArray(Items(g["destinationState"]?["eventStates"]).Select(e => (JsonNode)Location(e, ("eventId", "eventID"), ("lifetimeCash", "lifetimeCash"))).ToArray());
            return st;
        }

        static IEnumerable<JsonObject> Items(JsonNode list) => (list as JsonArray ?? new JsonArray()).OfType<JsonObject>();

        /// <summary>A location's saved state as the card's location stats: its counts, strains and the DJ (music or turntable) and lights boosts.</summary>
        static JsonObject Location(JsonObject g, params (string From, string To)[] more)
        {
            var st = new JsonObject();
            if (g == null) return st;
            foreach (var (from, to) in new[] { ("locationID", "locationID"), ("timeSpend", "timeSpend"), ("season", "season"), ("money", "coins"), ("seeds", "cash"),
                ("jars", "jars"), ("goldJars", "goldJars"), ("pps", "pps"), ("strainStatus", "strains"), ("strainsCount", "strainsCount") }.Concat(more))
                if (g[from] != null) st[to] = g[from].DeepClone();
            // A boost's key is left out for the first kind, Music.
            foreach (var (key, to) in new[] { ("Music", "djBoost"), ("Turntable", "djBoost"), ("Lights", "ledBoost") })
                if (Items(g["boosts"]).FirstOrDefault(b => (b["key"]?.ToString() ?? "Music") == key)?["overridenBoost"] is JsonNode boost) st[to] = boost.DeepClone();
            return st;
        }

        // ---- friends and gifts ----

        JsonObject FriendsLeaderboard(JsonObject d)
        {
            var p = NeedPlayer(d);
            p.Friends = ((TryParse(Str(d, "friends")) as JsonArray) ?? new JsonArray()).OfType<JsonObject>()
                .Select(f => new Friend { PlayerID = Str(f, "pID"), FacebookID = Str(f, "fID") }).ToList();
            var friends = new JsonArray();
            var added = new HashSet<string>();
            foreach (var f in p.Friends)
            {
                var q = S.Players.Values.FirstOrDefault(x => x.ID != p.ID && (x.ID == f.PlayerID || Same(f.FacebookID, x.FacebookID)));
                if (q == null || !added.Add(q.ID)) continue;
                var save = S.Saves.LastOrDefault(s => s.PlayerID == q.ID);
                var stats = new JsonObject();
                if (Stats(save)["playerLevel"] is JsonNode level) stats["playerLevel"] = level.DeepClone();
                friends.Add(new JsonObject { ["id"] = q.ID, ["facebookID"] = q.FacebookID, ["nickname"] = q.Nickname, ["stats"] = stats });
            }
            var gifts = new JsonArray(p.Inbox.Select(g => (JsonNode)new JsonObject { ["id"] = g.From, ["msg"] = g.Message }).ToArray());
            p.Inbox.Clear();
            return new JsonObject { ["friends"] = friends, ["gifts"] = gifts };
        }

        JsonObject SendGift(JsonObject d)
        {
            var p = NeedPlayer(d);
            var ids = (TryParse(Need(d, "friendID")) as JsonArray ?? throw new GameError("friendID must be a list", 5)).Select(x => x?.ToString()).Distinct();
            foreach (var id in ids)
                if (id != null && id != p.ID && S.Players.TryGetValue(id, out var to) && !to.Inbox.Any(g => g.From == p.ID))
                    to.Inbox.Add(new Gift { From = p.ID, Message = Str(d, "msg"), Sent = Now });
            return new JsonObject();
        }

        // ---- codes, newsletter, nickname, albums, subscriptions ----

        JsonObject CodeClaim(JsonObject d)
        {
            var p = NeedPlayer(d);
            string key = Need(d, "code").Trim().ToUpperInvariant();
            if (!S.Codes.TryGetValue(key, out var c)) throw new GameError("Invalid code " + key);
            if (c.Expires > 0 && Now > c.Expires)
            {
                long ago = Now - c.Expires;
                throw new GameError("Code has expired " + (ago >= 86400 ? ago / 86400 + "d" : ago >= 3600 ? ago / 3600 + "h" : Math.Max(1, ago / 60) + "m") + " ago");
            }
            if (c.Location != null && Str(d, "location") != c.Location) throw new GameError("This code is only valid for " + c.Location);
            if (p.ClaimedCodes.Contains(key)) throw new GameError("Code already claimed");
            p.ClaimedCodes.Add(key);
            return new JsonObject { ["code"] = c.Name, ["rewards"] = JsonNode.Parse(c.Rewards) };
        }

        JsonObject NewsletterAssign(JsonObject d)
        {
            var p = NeedPlayer(d);
            string email = Need(d, "email").Trim();
            int at = email.IndexOf('@');
            if (at < 1 || email.IndexOf('.', at) < at + 2 || email.EndsWith(".") || email.Contains(' ')) throw new GameError("Invalid email " + email);
            if (!Same(p.Email, email)) p.EmailVerified = false;
            p.Email = email;
            return new JsonObject();
        }

        JsonObject NewsletterVerify(JsonObject d)
        {
            var p = NeedPlayer(d);
            if (!Same(p.Email, Need(d, "email").Trim())) throw new GameError("Email not assigned to this player");
            p.EmailVerified = true;
            return new JsonObject();
        }

        string FreeNickname()
        {
            var taken = new HashSet<string>(S.Players.Values.Select(x => x.Nickname).Where(n => n != null), StringComparer.OrdinalIgnoreCase);
            int i = S.Players.Count + 1;
            while (taken.Contains("Player" + i)) i++;
            return "Player" + i;
        }

        JsonObject AlbumClaim(JsonObject d)
        {
            var p = NeedPlayer(d);
            string album = Need(d, "albumID");
            p.Albums.RemoveAll(a => a.AlbumID == album);
            var rec = new Album { AlbumID = album, TransactionID = Str(d, "transactionID"), Token = MD5(Sugar + p.ID + album).Substring(0, 16) };
            p.Albums.Add(rec);
            return new JsonObject { ["accessURL"] = $"{BaseUrl}albums/{Uri.EscapeDataString(album)}/{rec.Token}" };
        }

        JsonObject TrackSubscription(JsonObject d)
        {
            NeedPlayer(d).Subscriptions.Add(new JsonObject { ["receipt"] = d["receipt"]?.DeepClone(), ["idfa"] = Str(d, "idfa"), ["platform"] = Str(d, "platform"), ["time"] = Now }.ToJsonString());
            return new JsonObject();
        }

        // ---- destination events: scores are Currency texts ("1500", "1.25e20"), ranked highest first ----

        Dictionary<string, EventEntry> EventOf(JsonObject d)
        {
            string id = Need(d, "eventID");
            if (!S.Events.TryGetValue(id, out var e)) S.Events[id] = e = new Dictionary<string, EventEntry>();
            return e;
        }

        JsonObject EventJoin(JsonObject d)
        {
            var p = NeedPlayer(d);
            var entries = EventOf(d);
            string nick = Str(d, "nickname")?.Trim();
            if (string.IsNullOrEmpty(nick)) throw new GameError("Nickname is required");
            if (entries.Values.Any(e => e.PlayerID != p.ID && Same(e.Nickname, nick))) throw new GameError("Nickname " + nick + " is already taken");
            if (!entries.TryGetValue(p.ID, out var entry)) entries[p.ID] = entry = new EventEntry { PlayerID = p.ID, Score = "0", Joined = Now };
            entry.Nickname = p.Nickname = nick;
            entry.FacebookID = Str(d, "facebookID") ?? entry.FacebookID;
            if (!string.IsNullOrEmpty(entry.FacebookID)) p.FacebookID = entry.FacebookID;
            return new JsonObject();
        }

        JsonObject EventScore(JsonObject d)
        {
            var p = NeedPlayer(d);
            if (!EventOf(d).TryGetValue(p.ID, out var entry)) throw new GameError("Player has not joined this event");
            string score = Need(d, "score").Trim();
            if (double.IsNaN(ScoreKey(score).Mantissa)) throw new GameError("Invalid score " + score);
            entry.Score = score;
            if (!string.IsNullOrEmpty(Str(d, "nickname"))) entry.Nickname = Str(d, "nickname");
            return new JsonObject();
        }

        /// <summary>A score as (power of ten, mantissa in [1,10)), so values past double's range still order.</summary>
        static (long Exponent, double Mantissa) ScoreKey(string text)
        {
            int e = text.IndexOfAny(new[] { 'e', 'E' });
            if (!double.TryParse(e < 0 ? text : text.Substring(0, e), NumberStyles.Float, CultureInfo.InvariantCulture, out double m)) return (0, double.NaN);
            long exp = 0;
            if (e >= 0 && !long.TryParse(text.Substring(e + 1), out exp)) return (0, double.NaN);
            if (m == 0) return (long.MinValue, 0);
            int k = (int)Math.Floor(Math.Log10(Math.Abs(m)));
            return (exp + k, m / Math.Pow(10, k));
        }

        JsonObject EventLeaderboard(JsonObject d)
        {
            var p = NeedPlayer(d);
            var ranked = EventOf(d).Values.OrderByDescending(e => ScoreKey(e.Score)).ThenBy(e => e.Joined).ToList();
            JsonNode Item(int i) => new JsonObject
            {
                ["playerID"] = ranked[i].PlayerID, ["nickname"] = ranked[i].Nickname, ["facebookID"] = ranked[i].FacebookID,
                ["score"] = ranked[i].Score, ["rank"] = i + 1, ["IsCurrentPlayer"] = ranked[i].PlayerID == p.ID,
            };
            int me = ranked.FindIndex(e => e.PlayerID == p.ID);
            var r = new JsonObject { ["List"] = new JsonArray(Enumerable.Range(0, Math.Min(100, ranked.Count)).Select(Item).ToArray()), ["totalPlayers"] = ranked.Count };
            var before = new JsonArray(); var after = new JsonArray(); var friends = new JsonArray();
            if (me >= 0)
            {
                r["Player"] = Item(me);
                // Up to two rivals each side, one each when both sides have some: the player's box shows three rows.
                int up = Math.Min(me, me + 1 < ranked.Count ? 1 : 2), down = Math.Min(ranked.Count - me - 1, me > 0 ? 1 : 2);
                for (int i = me - up; i < me; i++) before.Add(Item(i));
                for (int i = me + 1; i <= me + down; i++) after.Add(Item(i));
                for (int i = 0; i < ranked.Count; i++)
                    if (i == me || p.Friends.Any(f => f.PlayerID == ranked[i].PlayerID || Same(f.FacebookID, ranked[i].FacebookID))) friends.Add(Item(i));
            }
            r["Befores"] = before; r["Afters"] = after; r["Friends"] = friends;
            return r;
        }

        // ---- goal tournaments: players join a group of their tier, points add up, ranks from points ----

        JsonObject TournamentJoin(JsonObject d)
        {
            var p = NeedPlayer(d);
            string ev = Need(d, "eventID"), tier = Need(d, "tierID"), nick = Str(d, "nickname")?.Trim();
            if (p.TournamentsBlocked) throw new GameError("Tournaments are not allowed for this player");
            if (string.IsNullOrEmpty(nick)) throw new GameError("Nickname is required");
            var groups = S.Groups.Where(g => g.EventID == ev).ToList();
            if (groups.SelectMany(g => g.Members).Any(m => m.PlayerID != p.ID && Same(m.Nickname, nick))) throw new GameError("Nickname " + nick + " is already taken");
            var group = groups.FirstOrDefault(g => g.Members.Any(m => m.PlayerID == p.ID));
            if (group == null)
            {
                group = groups.FirstOrDefault(g => g.TierID == tier && g.Members.Count < TournamentGroupSize);
                if (group == null) S.Groups.Add(group = new Group { ID = $"{ev}-{tier}-{groups.Count(g => g.TierID == tier) + 1}", EventID = ev, TierID = tier });
                group.Members.Add(new Member { PlayerID = p.ID, Joined = Now });
            }
            var member = group.Members.First(m => m.PlayerID == p.ID);
            member.Nickname = p.Nickname = nick;
            member.FacebookID = Str(d, "facebookID") ?? member.FacebookID;
            return new JsonObject { ["groupId"] = group.ID };
        }

        (Group, Member) MemberOf(JsonObject d, Player p)
        {
            var g = S.Groups.FirstOrDefault(x => x.ID == Str(d, "leaderboardID") && x.EventID == Str(d, "eventID")) ?? throw new GameError("Unknown leaderboard " + Str(d, "leaderboardID"));
            return (g, g.Members.FirstOrDefault(m => m.PlayerID == p.ID) ?? throw new GameError("Player has not joined this leaderboard"));
        }

        JsonObject TournamentScore(JsonObject d)
        {
            var (_, m) = MemberOf(d, NeedPlayer(d));
            long points = Long(d, "points");
            if (points < 0) throw new GameError("Invalid points");
            m.Points += points;
            m.Stamp = Math.Max(m.Stamp, d["stamp"] != null ? Long(d, "stamp") : Now);
            return new JsonObject();
        }

        JsonObject TournamentLeaderboard(JsonObject d)
        {
            var p = NeedPlayer(d);
            var (g, m) = MemberOf(d, p);
            var ranked = g.Members.OrderByDescending(x => x.Points).ThenBy(x => x.Stamp).ThenBy(x => x.Joined).ToList();
            int me = ranked.IndexOf(m);
            JsonNode Entry(int i) => new JsonObject
            {
                ["playerId"] = ranked[i].PlayerID, ["facebookId"] = ranked[i].FacebookID, ["name"] = ranked[i].Nickname,
                ["score"] = ranked[i].Points.ToString(CultureInfo.InvariantCulture), ["rank"] = (i + 1).ToString(CultureInfo.InvariantCulture),
            };
            int from = Math.Max(0, me - 2), to = Math.Min(ranked.Count - 1, me + 2);
            return new JsonObject
            {
                ["result"] = "ok", ["playerRank"] = me + 1, ["playerScore"] = m.Points,
                ["top"] = new JsonArray(Enumerable.Range(0, Math.Min(3, ranked.Count)).Select(Entry).ToArray()),
                ["surrounding"] = new JsonArray(Enumerable.Range(from, to - from + 1).Select(Entry).ToArray()),
            };
        }
    }
}
