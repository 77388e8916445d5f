/*
 * Adds gifting to a leaderboard row: a friend row shows a countdown to its next gift, a send
 * button and a sending state, while the current player's row hides gifting. A coroutine started on
 * enable recomputes the countdown every second. IsAvailableGifting and IsSendingGift drive a
 * three-way layout through their setters, and a change in availability is reported to the parent
 * popup. The popup calls SetupForCurrentUser or SetupForFriend and reads the same two flags to
 * batch its send-all request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Achievement;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.GameTime;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.FriendsLeaderboardUI
{
    public class FriendItemUI : BaseLeaderboardItem
    {
        public GameObject      ContainerBackgroundFriend;
        public GameObject      ContainerBackgroundOwn;
        public GameObject      ContainerGifting;
        public GameObject      ContainerGiftSending;
        public GameObject      ContainerGiftSendable;
        public GameObject      ContainerGiftPending;
        public TMPro.TextMeshProUGUI TextGiftTimeLeft;


        /// <summary>
        /// Null for the current player's row; the countdown loop and the popup's send-all both skip
        /// such rows.
        /// </summary>
        protected Friends.FriendLeaderboardItem mRepresent;
        protected bool                          mIsAvailableGifting;
        protected bool                          mIsSendingGift;

        protected FacebookManager    FacebookManager;
        protected ServerManager      ServerManager;
        protected TimeManager        TimeManager;
        protected AchievementManager AchievementManager;
        protected AnalyticsManager   AnalyticsManager;

        public override Friends.FriendLeaderboardItem Represent
        {
            get { return mRepresent; }
        }

        public void OnEnable()
        {
            // Deactivating the GameObject stops its coroutines, so each activation starts a new
            // loop.
            StartCoroutine(RefreshTimerAsync());
        }

        public void SetupForCurrentUser()
        {
            mRepresent = null;
            ContainerBackgroundFriend.SetActiveOptimized(false);
            ContainerBackgroundOwn   .SetActiveOptimized(true);
            ContainerGifting         .SetActiveOptimized(false);

            // A count is built for every tier from player state, so all five keys exist for the
            // base Setup. The rank shown is PlayerLevel + 1, so a stored level of 4 displays 5.
            Setup(FacebookManager.FacebookID,
                  new [] {BusinessTreeTypes.Common,
                          BusinessTreeTypes.Uncommon,
                          BusinessTreeTypes.Rare,
                          BusinessTreeTypes.Elite,
                          BusinessTreeTypes.Legendary}.ToDictionary(x => x, x => PlayerStateManager.State.GetStrainCount(x)),
                  PlayerStateManager.State.PlayerLevel + 1);
        }

        public void SetupForFriend(Friends.FriendLeaderboardItem Item)
        {
            mRepresent = Item;

            ContainerBackgroundFriend.SetActiveOptimized(true);
            ContainerBackgroundOwn   .SetActiveOptimized(false);
            ContainerGifting         .SetActiveOptimized(true);

            Setup();
        }

        protected IEnumerator RefreshTimerAsync()
        {
            // Never exits on its own. Rows without a friend entry only wait, because RefreshTimer
            // dereferences OriginalItem.
            while (true)
            {
                if (Represent == null || Represent.OriginalItem == null)
                {
                    yield return new WaitForSeconds(1);
                    continue;
                }

                RefreshTimer();
                yield return new WaitForSeconds(1);
            }
        }

        public bool RefreshTimer()
        {
            // Elapsed time since the last gift is clamped at zero and subtracted from a 24-hour
            // window. With 3600 seconds elapsed, 86400 - 3600 leaves 82800 seconds (23 hours);
            // after 90000 seconds the result clamps to zero.
            var TimeLeft = TimeSpan.FromSeconds(Math.Max(0, 24 * 3600 - Math.Max(0, TimeManager.Time - Represent.OriginalItem.LastSentDateTime)));

            TextGiftTimeLeft.SetLocalText(TimeLeft.ToReadableHoursMaxString());

            // A gift is sendable once less than one second remains. The popup is notified only
            // when this flips, so the send-all button is not re-evaluated on every tick.
            var IsSendable = TimeLeft.TotalSeconds < 1;
            if (IsAvailableGifting != IsSendable)
            {
                IsAvailableGifting = IsSendable;
                ParentPopup.RefreshSendToAllButton();
            }

            return IsAvailableGifting;
        }

        public void OnGiftSendClicked()
        {
            // Blocks a second request while one is in flight; the setter also switches the row to
            // its sending layout.
            if (IsSendingGift)
            {
                return;
            }

            IsSendingGift = true;

            ServerManager
                .Create<FriendsSendGift, FriendsSendGiftResponse>()
                .AddFriend(Represent.PlayerID)
                .Call((Request, Response) =>
                {
                    if (Represent.OriginalItem == null)
                        return;

                    // The entry records the send first, so RefreshTimer then recomputes the
                    // countdown and layout from the updated entry.
                    Represent.OriginalItem.OnGiftSent();
                    IsSendingGift = false;
                    RefreshTimer();

                    // Counters and analytics are updated only on success, one gift at a time. The
                    // error path only clears the sending flag, which brings back the previous
                    // sendable or pending layout.
                    PlayerStateManager.CurrentLocationState.TotalGiftsSent++;
                    AchievementManager.Processor.OnGiftSent(1);

                    var Representees = new List<string>();
                    Representees.Add(Represent.PlayerID);
                    AnalyticsManager.GiftSent(Representees);
                },
                Error =>
                {
                    IsSendingGift = false;
                });
        }

        public bool IsAvailableGifting
        {
            get { return mIsAvailableGifting; }

            set
            {
                mIsAvailableGifting = value;
                // Both setters re-layout on every assignment, even when the value is unchanged.
                RefreshGiftingLayout();
            }
        }

        public bool IsSendingGift
        {
            get { return mIsSendingGift; }

            set
            {
                mIsSendingGift = value;
                RefreshGiftingLayout();
            }
        }

        public void RefreshGiftingLayout()
        {
            // Exactly one container is active: sending overrides everything, and otherwise
            // availability chooses between sendable and pending.
            ContainerGiftSending .SetActiveOptimized(IsSendingGift);
            ContainerGiftSendable.SetActiveOptimized(!IsSendingGift && IsAvailableGifting);
            ContainerGiftPending .SetActiveOptimized(!IsSendingGift && !IsAvailableGifting);
        }


        /// <summary>
        /// Supplies the managers this subclass adds; the base class's own Construct fills the
        /// shared ones.
        /// </summary>
        [Inject]
        public void Construct(FacebookManager    facebookManager,
                              ServerManager      serverManager,
                              TimeManager        timeManager,
                              AchievementManager achievementManager,
                              AnalyticsManager   analyticsManager)
        {
            FacebookManager    = facebookManager;
            ServerManager      = serverManager;
            TimeManager        = timeManager;
            AchievementManager = achievementManager;
            AnalyticsManager   = analyticsManager;
        }
    }
}
