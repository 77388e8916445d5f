// Stand-in for the game's server: HTTP transport on 127.0.0.1, the signed data/secure protocol, the host/test API and persistence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>A handled error: answered with its HTTP status and the client's ServerError body.</summary>
    public class GameError : Exception
    {
        public int Status, Code;
        public GameError(string message, int code = 1, int status = 400) : base(message) { Status = status; Code = code; }
    }

    public partial class Server
    {
        static readonly JsonSerializerOptions FileJson = new JsonSerializerOptions { IncludeFields = true };
        readonly object mLock = new object();
        readonly List<(string Route, string Data)> mReceived = new List<(string, string)>();
        readonly string mFile;
        HttpListener mListener;
        State S = new State();

        public int Port { get; private set; }
        public string Sugar => S.Sugar;
        /// <summary>Base address, e.g. "http://127.0.0.1:5123/".</summary>
        public string BaseUrl => $"http://127.0.0.1:{Port}/";
        /// <summary>The format string the client reads from the "Server" asset: string.Format(Url, route).</summary>
        public string Url => BaseUrl + "{0}";
        public string ServerAssetText => Convert.ToBase64String(Encoding.UTF8.GetBytes(Url));
        public string SugarAssetText => Convert.ToBase64String(Encoding.UTF8.GetBytes(Sugar));
        /// <summary>The server clock (UTC); tests may replace it.</summary>
        public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;
        /// <summary>Clients older than this version are told they are obsolete (null: none); "MinVersion" in the state file.</summary>
        public string MinVersion => S.MinVersion;
        public int TournamentGroupSize { get; set; } = 50;

        /// <param name="stateFile">Optional JSON file keeping the state between runs.</param>
        public Server(string sugar = null, string stateFile = null)
        {
            mFile = stateFile;
            if (mFile != null && File.Exists(mFile))
                S = JsonSerializer.Deserialize<State>(File.ReadAllText(mFile), FileJson) ?? new State();
            if (!string.IsNullOrEmpty(sugar) || string.IsNullOrEmpty(S.Sugar))
            {
                S.Sugar = string.IsNullOrEmpty(sugar) ? Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant() : sugar;
                Persist();
            }
        }

        public Server Start(int port = 0)
        {
            for (int attempt = 0; ; attempt++)
            {
                Port = port != 0 ? port : FreePort();
                mListener = new HttpListener();
                mListener.Prefixes.Add(BaseUrl);
                try { mListener.Start(); break; }
                catch (HttpListenerException) when (port == 0 && attempt < 5) { mListener.Close(); }
            }
            Task.Run(Loop);
            return this;
        }

        public void Stop()
        {
            try { mListener?.Stop(); mListener?.Close(); } catch (ObjectDisposedException) { }
            mListener = null;
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>What the server was sent, in order: (route, request data JSON).</summary>
        public IReadOnlyList<(string Route, string Data)> Received { get { lock (mLock) return mReceived.ToList(); } }
        public bool WasCalled(string route) { lock (mLock) return mReceived.Any(r => r.Route == route); }
        public IReadOnlyList<string> PlayerIDs { get { lock (mLock) return S.Players.Keys.ToList(); } }
        /// <summary>The game data last saved for the player, or null.</summary>
        public string SavedGameData(string playerID) { lock (mLock) return S.Saves.LastOrDefault(s => s.PlayerID == playerID)?.GameData; }

        /// <summary>Queues an admin gift (AdminGiftSetting JSON) given at the next session start or gift check.</summary>
        public void QueueAdminGift(string playerID, string json) { lock (mLock) { PlayerOf(playerID).AdminGifts.Add(JsonNode.Parse(json).ToJsonString()); Persist(); } }
        /// <summary>Queues an admin restore of progress (game data JSON) sent at the next session start.</summary>
        public void QueueRestoreProgress(string playerID, string title, string message, string gameData)
        {
            lock (mLock) { PlayerOf(playerID).Restore = new JsonObject { ["title"] = title, ["message"] = message, ["gameData"] = gameData }.ToJsonString(); Persist(); }
        }
        public void BlockTournaments(string playerID, bool blocked = true) { lock (mLock) { PlayerOf(playerID).TournamentsBlocked = blocked; Persist(); } }
        /// <summary>Adds a community code; rewardsJson is a JSON array of {type, value, minValue?}.</summary>
        public void AddCode(string code, string rewardsJson, string location = null, DateTime? expires = null)
        {
            JsonNode.Parse(rewardsJson);
            lock (mLock) { S.Codes[code.Trim().ToUpperInvariant()] = new Code { Name = code.Trim(), Rewards = rewardsJson, Location = location, Expires = expires.HasValue ? Unix(expires.Value) : 0 }; Persist(); }
        }

        async Task Loop()
        {
            var listener = mListener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            int status = 200;
            string body;
            try
            {
                string path = ctx.Request.Url.AbsolutePath.Trim('/');
                string text;
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
                body = ctx.Request.HttpMethod == "GET" ? Page(path, ref status) : Handle(path, text);
            }
            catch (GameError e) { status = e.Status; body = ErrorBody(e.Status, e.Code, e.Message); }
            catch (Exception e) { status = 500; body = ErrorBody(500, 0, e.Message); }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        static string ErrorBody(int status, int code, string message) =>
            new JsonObject { ["statusCode"] = status, ["errorCode"] = code, ["errorMessage"] = message }.ToJsonString();

        /// <summary>One POST: checks secure == MD5(sugar + data), runs the route, signs the reply.</summary>
        public string Handle(string path, string body)
        {
            JsonObject outer;
            try { outer = JsonNode.Parse(body) as JsonObject; } catch (JsonException) { outer = null; }
            string data = outer?["data"] is JsonValue dv && dv.TryGetValue(out string ds) ? ds : null;
            string secure = outer?["secure"]?.ToString();
            if (data == null || secure == null) throw new GameError("Missing data or secure", 2);
            if (!string.Equals(secure, MD5(Sugar + data), StringComparison.OrdinalIgnoreCase)) throw new GameError("Invalid secure", 3, 403);
            var d = JsonNode.Parse(data) as JsonObject ?? throw new GameError("Invalid data", 2);
            string route = path == "api" ? Str(d, "endpoint") : path;
            JsonObject reply;
            lock (mLock)
            {
                mReceived.Add((route, data));
                if (!Routes.TryGetValue(route ?? "", out var handler)) throw new GameError("Unknown endpoint " + route, 4, 404);
                reply = handler(this, d);
                Persist();
            }
            string json = reply.ToJsonString();
            return new JsonObject { ["data"] = json, ["secure"] = MD5(Sugar + (json.Length > 1024 ? json.Substring(0, 1024) : json)) }.ToJsonString();
        }

        /// <summary>GET pages: the album access URLs handed out by players/albums/claim.</summary>
        string Page(string path, ref int status)
        {
            var parts = path.Split('/');
            lock (mLock)
                if (parts.Length == 3 && parts[0] == "albums")
                    foreach (var p in S.Players.Values)
                        foreach (var a in p.Albums)
                            if (a.AlbumID == Uri.UnescapeDataString(parts[1]) && a.Token == parts[2])
                                return new JsonObject { ["albumID"] = a.AlbumID, ["playerID"] = p.ID, ["transactionID"] = a.TransactionID }.ToJsonString();
            throw new GameError("Not found", 4, 404);
        }

        void Persist()
        {
            if (mFile == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(mFile)));
            File.WriteAllText(mFile + ".tmp", JsonSerializer.Serialize(S, FileJson));
            File.Move(mFile + ".tmp", mFile, true);
        }

        public static string MD5(string text) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        long Now => Unix(Clock()) + S.ClockOffset;
        static long Unix(DateTime t) => (long)Math.Round((t.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds);

        /// <summary>A field as text (strings as they are, numbers and objects as JSON), or null when missing.</summary>
        static string Str(JsonObject d, string key)
        {
            var n = d[key];
            if (n == null) return null;
            return n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();
        }
        static long Long(JsonObject d, string key) => long.TryParse(Str(d, key), out long v) ? v : (long)(double.TryParse(Str(d, key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double f) ? f : 0);
        static string Need(JsonObject d, string key) => string.IsNullOrEmpty(Str(d, key)) ? throw new GameError(key + " is required", 5) : Str(d, key);
    }
}
