/*
 * Keeps the player's friend list, gift inbox and last friends leaderboard, and refreshes them from
 * the server. Refresh decides whether a server call is due. On success it merges the returned
 * friends into the stored list through Sync and AddFriend, adds new gifts, answers the caller's
 * callbacks and sends an analytics event. The active-friend list, the non-player Facebook friend
 * list and the bonus count are derived from Friends and cached on first read, so changes to the
 * friend list go through RefreshActiveFriends to rebuild them. Injected managers supply settings,
 * object creation, player state, analytics and achievements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Zenject;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using UniRx;
using MelleVel.Settings;
using MelleVel.Dependency;
using MelleVel.Friends.Settings;
using System.Collections;
using UnityEngine;
using Newtonsoft.Json.Linq;
using MelleVel.Scenes.Game;
using MelleVel.Settings.Helper;
using MelleVel.Settings.Elements;
using MelleVel.Achievement;
using MelleVel.Persisting;
using MelleVel.Facebook;
using MelleVel.Persisting.Base;

namespace MelleVel.Friends
{
    public class FriendsState
    {
        /// <summary>
        /// Set while a leaderboard request is in flight. Refresh will not start a second request
        /// until the response or error handler clears it.
        /// </summary>
        protected bool IsRefreshing;

        [NonSerialized, JsonIgnore, Inject]
        protected GameSettingsManager GameSettingsManager;

        [NonSerialized, JsonIgnore, Inject]
        protected DependencyManager DependencyManager;

        [NonSerialized, JsonIgnore, Inject]
        protected FacebookManager FacebookManager;

        [NonSerialized, JsonIgnore, Inject]
        protected ServerManager ServerManager;

        [NonSerialized, JsonIgnore, Inject]
        protected State.PlayerStateManager PlayerStateManager;

        [NonSerialized, JsonIgnore, Inject]
        protected Persisting.AnalyticsManager AnalyticsManager;

        [NonSerialized, JsonIgnore, Inject]
        protected MelleVel.Achievement.AchievementManager AchievementManager;

        #region Gifts
        /// <summary>
        /// This value is not serialized, so after load it is DateTime.MinValue and any elapsed-time
        /// check counts as overdue. AddFriend and a forced Refresh reset it the same way.
        /// </summary>
        [JsonIgnore]
        protected DateTime LastSynced { get; set; }

        [JsonProperty("giftCount")]
        protected ReactiveProperty<int> mGiftCount { get; set; }

        [JsonIgnore]
        public ReactiveProperty<int> GiftCount
        {
            get
            {
                if (mGiftCount == null)
                {
                    mGiftCount = new ReactiveProperty<int>();
                }
                return mGiftCount;
            }
        }

        [JsonProperty("gifts")]
        protected List<InboxGift> mGifts { get; set; }

        [JsonIgnore]
        public List<InboxGift> Gifts
        {
            get
            {
                if (mGifts == null)
                {
                    mGifts = new List<InboxGift>();
                }
                return mGifts;
            }
        }
        #endregion Gifts


        #region Friends
        /// <summary>
        /// Serialized backing list for every known friend, including deleted entries and entries
        /// with no ID. The getter creates the list on first use.
        /// </summary>
        [JsonProperty("friends")]
        protected List<Friend> _mFriends { get; set; }

        [JsonIgnore]
        protected List<Friend> Friends
        {
            get
            {
                if (_mFriends == null)
                {
                    _mFriends = new List<Friend>();
                }
                return _mFriends;
            }

            set
            {
                _mFriends = value;
            }
        }

        [JsonIgnore]
        protected List<Friend> mActiveFriends { get; set; }

        [JsonIgnore]
        public List<Friend> ActiveFriends
        {
            get
            {
                if (mActiveFriends == null)
                {
                    // Cached until RefreshActiveFriends runs. It keeps friends that are non-null,
                    // not deleted and have a player ID or a Facebook ID.
                    mActiveFriends = Friends.Where(x => x != null && x.StatusDeleted == false && (x.HasPlayerID || x.HasFacebookID)).ToList();
                }
                return mActiveFriends;
            }
        }

        [JsonIgnore]
        protected List<Friend> mFacebookFriendsNonPlayer { get; set; }

        [JsonIgnore]
        public List<Friend> FacebookFriendsNonPlayer
        {
            get
            {
                if (mFacebookFriendsNonPlayer == null)
                {
                    // Friends who have a Facebook ID but no player ID, meaning invited contacts
                    // who are not playing. Cached the same way as ActiveFriends.
                    mFacebookFriendsNonPlayer = Friends.Where(x => x.StatusDeleted == false && x.HasPlayerID == false && x.HasFacebookID).ToList();
                }
                return mFacebookFriendsNonPlayer;
            }
        }

        /// <summary>
        /// Clears the three derived caches, including the serialized bonus count, so each one is
        /// recomputed from Friends on its next read.
        /// </summary>
        public void RefreshActiveFriends()
        {
            mActiveFriends = null;
            mFacebookFriendsNonPlayer = null;
            mBonusFriendsCount = null;
        }

        /// <summary>
        /// Matches each leaderboard entry to stored friends, merges the server data into them and
        /// links the entry back to its stored friend through OriginalItem.
        /// </summary>
        public void Sync(List<FriendLeaderboardItem> RequestedFriends)
        {
            RequestedFriends.ForEach(delegate(FriendLeaderboardItem Friend)
            {
                // A stored friend can match by player ID, by Facebook ID or by both; Distinct
                // keeps one copy so it is merged only once per entry. If one stored friend matches
                // by player ID and another by Facebook ID, both are merged and OriginalItem ends
                // up pointing to the Facebook match, which comes later in the union.
                List<Friend> UpdateFriends = ActiveFriends.Where(x => x.HasPlayerID && x.PlayerID == Friend.PlayerID).Union(ActiveFriends.Where(x => x.HasFacebookID && x.FacebookID == Friend.FacebookID)).Distinct().ToList();
                
                if (UpdateFriends.Count > 0)
                {
                    UpdateFriends.ForEach(delegate(Friend FriendEntry)
                    {
                        FriendEntry.Merge(Friend);
                        Friend.OriginalItem = FriendEntry;
                    });
                }
                else
                {
                    // With no match, a friend is created through DependencyManager carrying only
                    // the entry's two IDs, linked to the entry and stored through AddFriend.
                    Friend NewFriend = DependencyManager.Create<Friend>(delegate(Friend e)
                    {
                        e.PlayerID = Friend.PlayerID;
                        e.FacebookID = Friend.FacebookID;
                    });

                    Friend.OriginalItem = NewFriend;

                    AddFriend(NewFriend);
                }
            });

            // AddFriend already clears the caches for each new friend; this call also covers
            // entries that were only merged.
            RefreshActiveFriends();
        }
        #endregion Friends

        /// <summary>
        /// Adds a friend unless a stored entry shares its Facebook ID or player ID. In that case
        /// the new data is merged into an existing entry and the new object itself is not stored.
        /// Null input is ignored.
        /// </summary>
        public void AddFriend(Friend Friend)
        {
            if (Friend == null)
            {
                return;
            }
            List<Friend> AllFriends = new List<Friend>();

            if (Friend.HasFacebookID)
            {
                AllFriends.AddRange(Friends.Where(x => x != null && x.FacebookID == Friend.FacebookID));
            }

            if (Friend.HasPlayerID)
            {
                AllFriends.AddRange(Friends.Where(x => x != null && x.PlayerID == Friend.PlayerID));
            }

            if (AllFriends.Count < 1)
            {
                Friends.Add(Friend);
            }
            else
            {
                // Order matters here: the new friend goes first, the last match becomes the entry
                // that is kept, and every other item is merged into it. Example: a new friend F
                // matching stored A by Facebook ID and stored B by player ID gives [F, A, B], so B
                // is kept and receives the data of F and A.
                AllFriends.Insert(0, Friend);

                Friend MainFriend = AllFriends.LastOrDefault();
                Friend[] FriendsToMerge = AllFriends.Take(AllFriends.Count - 1).ToArray();
                MainFriend.Merge(FriendsToMerge);
            }

            RefreshActiveFriends();
            // Resetting LastSynced makes the next Refresh call the server, whatever
            // FriendsSyncDelay says.
            LastSynced = DateTime.MinValue;
        }

        public void AddFriends(IEnumerable<Friend> Friends)
        {
            foreach (Friend Friend in Friends)
            {
                AddFriend(Friend);
            }
        }

        /// <summary>
        /// Creates bare friends that carry only a Facebook ID, skipping null or empty IDs and IDs
        /// already stored. The query is lazy, so each ID is tested against Friends only when
        /// AddFriends reaches it, after earlier IDs from the same call have been added.
        /// </summary>
        public void AddFriendsByFacebookID(params string[] FacebookIDs)
        {
            AddFriends(FacebookIDs.Where(FacebookID => string.IsNullOrEmpty(FacebookID) == false).Where(FacebookID => Friends.Any(Friend => Friend.HasFacebookID && Friend.FacebookID == FacebookID) == false).Select(FacebookID => DependencyManager.Create<Friend>(delegate(Friend Friend)
            {
                Friend.FacebookID = FacebookID;
            })));
        }

        #region processing

        /// <summary>
        /// Last successful leaderboard response. It stays null until the first response arrives,
        /// which makes Refresh call the server.
        /// </summary>
        public FriendsLeaderboardResponse Leaderboard { get; protected set; }

        /// <summary>
        /// Serialized, so a saved count is reused after load until RefreshActiveFriends clears it.
        /// </summary>
        [JsonProperty("bonusFriendsCount")]
        public int? mBonusFriendsCount { get; set; }
        [JsonIgnore]
        public int BonusFriendsCount
        {
            get
            {
                if (mBonusFriendsCount == null) {
                    // Counts active friends that have a player ID.
                    mBonusFriendsCount = ActiveFriends.Where(x => x.HasPlayerID).Count();
                }
                if (mBonusFriendsCount != null) {
                    return mBonusFriendsCount.Value;
                }

                return 0;
            }
        }

        /// <summary>
        /// Calls the server only when a sync is due and none is already running. Otherwise it
        /// answers the callbacks at once from the cached Leaderboard.
        /// </summary>
        public void Refresh(System.Action<FriendsLeaderboardResponse> SuccessCallBack = null, System.Action<ServerError> FailedCallBack = null, bool ForceSync = false)
        {


            if (ForceSync)
            {
                LastSynced = DateTime.MinValue;
            }

            // A sync is due when no leaderboard is held yet, or when more than FriendsSyncDelay
            // seconds have passed. Example: with a delay of 60, a last sync 45 s ago and a
            // leaderboard present, no call is made; at 61 s a call is made.
            bool ShouldSync = false;
            if (Leaderboard == null)
            {
                ShouldSync = true;
            }

            if (ShouldSync == false) {
                double Diff = System.DateTime.UtcNow.Subtract(LastSynced).TotalSeconds;
                ShouldSync = (Diff > GameSettingsManager.CurrentLocationDefaults.FriendsSyncDelay);
            }

            // While a request is in flight, the caller gets the current leaderboard at once.
            // Before the first leaderboard exists, the caller gets the failure callback with the
            // generic error instead.
            if (ShouldSync && IsRefreshing)
            {
                ShouldSync = false;
            }

            if (ShouldSync == false)
            {
                ProcessComplete(SuccessCallBack, FailedCallBack);
                return;
            }

            IsRefreshing = true;

            ServerManager.Create<FriendsLeaderboard, FriendsLeaderboardResponse>().Call(delegate (FriendsLeaderboard Request, FriendsLeaderboardResponse Response)
            {
                // Friends are merged before gifts so that RefreshGiftCount can match gifts to
                // friends, and both finish before the callbacks see the data. IsRefreshing is
                // cleared only after the callbacks, so a Refresh started inside them cannot start
                // another request.
                LastSynced = DateTime.UtcNow;
                Leaderboard = Response;

                Sync(Response.Friends);
                ProcessGifts(Response.Gifts);
                ProcessComplete(SuccessCallBack, FailedCallBack);
                IsRefreshing = false;

                // These values are read after Sync and ProcessGifts, so the event describes the
                // refreshed state.
                Dictionary<string, object> EventData = new Dictionary<string, object>() {
                                { "InvitedWithFacebook", FacebookFriendsNonPlayer.Count },
                                { "Connected", BonusFriendsCount },
                                { "GiftsCount", GiftCount.Value },
                                { "CurrentBonus", PlayerStateManager.State.FriendsBonus },
                                { "MaxBonus", PlayerStateManager.State.CurrentXPLevel.MaxFriendsBonus },
                            };

                AnalyticsManager.SendEvent("FriendsSync", EventData);

            }, delegate (ServerError Error)
            {
                // On error, an older Leaderboard, if one exists, is still passed to the success
                // callback. The error reaches the caller only when no leaderboard exists yet.
                ProcessComplete(SuccessCallBack, FailedCallBack, Error);
                IsRefreshing = false;
            });
        }

        /// <summary>
        /// The success callback receives Leaderboard when one exists. Otherwise the failure
        /// callback gets the given error, or a generic retry message when the error is null.
        /// </summary>
        private void ProcessComplete(System.Action<FriendsLeaderboardResponse> SuccessCallBack, System.Action<ServerError> FailedCallBack, ServerError Error = null)
        {
            if (Leaderboard != null && SuccessCallBack != null)
            {
                SuccessCallBack(Leaderboard);
            }
            else if (FailedCallBack != null)
            {
                if (Error == null)
                {
                    Error = new ServerError()
                    {
                        ErrorMessage = "Please try again Later",
                    };
                }

                FailedCallBack(Error);
            }
        }
        #endregion processing

        #region Gifts
        public void ProcessGifts(List<InboxGift> ParameterGifts)
        {
            // Drops gifts without a sender PlayerID, and gifts from a sender who already has a
            // gift in the list.
            Gifts.AddRange(
                ParameterGifts.Where(NewGift => string.IsNullOrEmpty(NewGift.PlayerID) == false)
                              .Where(NewGift => Gifts.Any(Gift => Gift.PlayerID == NewGift.PlayerID) == false));
            RefreshGiftCount();
        }

        /// <summary>
        /// The caller passes a gift taken from Gifts. After it is removed, the location's
        /// received-gift total, achievements and analytics are updated and the pending count is
        /// recomputed.
        /// </summary>
        public void GiftClaimed(InboxGift Gift)
        {
            Gifts.Remove(Gift);
            PlayerStateManager.CurrentLocationState.TotalGiftsReceived++;
            AchievementManager.Processor.OnGiftReceived();
            AnalyticsManager.GiftAccepted(Gift);
            RefreshGiftCount();

        }

        public void RefreshGiftCount()
        {
            // Counts only gifts whose sender is a stored friend, deleted entries included.
            // Example: three pending gifts, one of them from a PlayerID not in Friends, gives a
            // count of 2.
            GiftCount.Value = Gifts.Where(Gift => Friends.Any(Friend => Friend.PlayerID == Gift.PlayerID)).Count();
        }

        #endregion Gifts
    }
}
