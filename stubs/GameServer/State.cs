// Stand-in for the game's server: the in-memory records it keeps (written to the optional state file as JSON).
using System.Collections.Generic;

namespace GameServer
{
    public class State
    {
        /// <summary>The shared key (kept, as a deployed server's is: the client's save is keyed with it) and the oldest version let in (null: any).</summary>
        public string Sugar, MinVersion;
        /// <summary>Seconds the server's clock runs ahead of the machine's (a tester's setting: an event's or tournament's end reached at the next start).</summary>
        public long ClockOffset;
        public Dictionary<string, Player> Players = new Dictionary<string, Player>();
        public List<Save> Saves = new List<Save>();
        public Dictionary<string, Code> Codes = new Dictionary<string, Code>();
        public Dictionary<string, Dictionary<string, EventEntry>> Events = new Dictionary<string, Dictionary<string, EventEntry>>();
        public List<Group> Groups = new List<Group>();
    }

    public class Player
    {
        public string ID, DeviceID, Platform, Version, BuildID, SessionID, Nickname, FacebookID, GameCenterID, FacebookToken, PushToken, Email, Restore;
        public bool EmailVerified, TournamentsBlocked;
        public long Created, LastSeen;
        public List<Friend> Friends = new List<Friend>();
        public List<Gift> Inbox = new List<Gift>();
        public List<string> AdminGifts = new List<string>(), ClaimedCodes = new List<string>(), Subscriptions = new List<string>();
        public List<Album> Albums = new List<Album>();
    }

    public class Friend { public string PlayerID, FacebookID; }
    public class Gift { public string From, Message; public long Sent; }
    public class Album { public string AlbumID, TransactionID, Token; }
    public class Code { public string Name, Rewards, Location; public long Expires; }

    public class Save
    {
        public string PlayerID, FacebookID, GameCenterID, DeviceID, DeviceName, SaveID, Hash, GameData;
        public long Time;
    }

    public class EventEntry { public string PlayerID, Nickname, FacebookID, Score; public long Joined; }

    public class Group
    {
        public string ID, EventID, TierID;
        public List<Member> Members = new List<Member>();
    }

    public class Member { public string PlayerID, Nickname, FacebookID; public long Points, Stamp, Joined; }
}
