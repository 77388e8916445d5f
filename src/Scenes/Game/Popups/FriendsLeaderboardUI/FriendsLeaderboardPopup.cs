/*
 * Runs the friends popup. On enable it starts a server refresh of friend data, opens the inbox tab
 * when gifts are waiting and the leaderboard otherwise, and fills the Facebook and bonus texts.
 * When the refresh succeeds, pooled rows are rebuilt sorted by level with the current player mixed
 * in, followed by Facebook friends who don't play, then the inbox. CreatedFriends keeps the friend
 * rows, which report availability back through RefreshSendToAllButton. Going offline while shown
 * hides the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Achievement;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Common.Tabs;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.Friends;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings;
using MelleVel.State;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.FriendsLeaderboardUI
{
    public class FriendsLeaderboardPopup : BasePopup
    {
        public Transform        ContainerInviteFriends;

        public FriendItemUI     FriendItemUIPreset;

        protected ComponentPooler mFriendsPooler;
        /// <summary>
        /// Created on first access, with new rows placed under the preset's parent. DiContainer
        /// must already be injected by then.
        /// </summary>
        public ComponentPooler FriendsPooler
        {
            get
            {
                if (mFriendsPooler == null)
                {
                    mFriendsPooler = ComponentPooler.Create<FriendItemUI>(DiContainer, FriendItemUIPreset.transform.parent, FriendItemUIPreset, 3);
                }

                return mFriendsPooler;
            }
        }

        public FacebookFriendItemUI FacebookFriendItemPreset;

        protected ComponentPooler mFacebookFriendsPooler;
        public ComponentPooler FacebookFriendsPooler
        {
            get
            {
                if (mFacebookFriendsPooler == null)
                {
                    mFacebookFriendsPooler = ComponentPooler.Create<FacebookFriendItemUI>(DiContainer, FacebookFriendItemPreset.transform.parent, FacebookFriendItemPreset, 3);
                }

                return mFacebookFriendsPooler;
            }
        }

        public InboxItemUI      InboxItemUIPreset;

        protected ComponentPooler mInboxItemPooler;
        public ComponentPooler InboxItemPooler
        {
            get
            {
                if (mInboxItemPooler == null)
                {
                    mInboxItemPooler = ComponentPooler.Create<InboxItemUI>(DiContainer, InboxItemUIPreset.transform.parent, InboxItemUIPreset, 3);
                }

                return mInboxItemPooler;
            }
        }

        public TabItem          TabItemLeaderboard;
        public TabItem          TabItemInbox;
        public TabItem          TabItemBonus;
        public GameObject       ContainerInboxContent;
        public GameObject       ContainerInboxNoContent;
        public GameObject       ContainerLoader;
        public GameObject       ContainerContent;
        public GameObject       ContainerError;
        public TextMeshProUGUI  TextError;
        public GameObject[]     ContainerFacebookConnected;
        public GameObject[]     ContainerFacebookNotConnected;
        public GameObject       ContainerSendGiftsAllFriends;
        public TextMeshProUGUI  TextUpToBonus;
        public TextMeshProUGUI  TextFriendsCount;
        public TextMeshProUGUI  TextBonus;


        /// <summary>
        /// Only friend rows are added here, never the current player's row, so send-all and the
        /// button check cover friends only.
        /// </summary>
        protected List<FriendItemUI> mCreatedFriends;
        private IDisposable mConnectionSubscription;

        public TabsContainer TabsContainer
        {
            get { return gameObject.GetComponent<TabsContainer>(); }
        }

        public List<FriendItemUI> CreatedFriends
        {
            get
            {
                if (mCreatedFriends == null)
                {
                    mCreatedFriends = new List<FriendItemUI>();
                }

                return mCreatedFriends;
            }
        }

        public override InventoryFlag HasInventory { get { return InventoryFlag.All; } }

        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager  PlayerStateManager;
        protected AchievementManager  AchievementManager;
        protected AnalyticsManager    AnalyticsManager;
        protected FirebaseManager     FirebaseManager;
        protected FacebookManager     FacebookManager;
        protected ServerManager       ServerManager;
        protected DiContainer         DiContainer;
        protected GameScene           GameScene;


        public void OnEnable()
        {
            ContainerError.SetActiveOptimized(false);
            LoadLeaderboard();
            // Waiting gifts take priority: any positive GiftCount opens the inbox tab, otherwise
            // the leaderboard opens.
            SwitchTab(PlayerStateManager.FriendsState.GiftCount.Value > 0 ? TabItemInbox : TabItemLeaderboard);

            // AddTo(this) ties the subscription to this component's lifetime, not to disable. Each
            // OnEnable releases the previous subscription before adding a new one.
            if (mConnectionSubscription != null) mConnectionSubscription.Dispose();
            mConnectionSubscription = PlayerStateManager.IsConnectedToInternetReactive.Subscribe(OnIsConnectedToInternetChanged).AddTo(this);

            var HasFacebook = FacebookManager.IsConnected;

            ContainerFacebookConnected   .SetActiveOptimized(HasFacebook);
            ContainerFacebookNotConnected.SetActiveOptimized(!HasFacebook);

            TextFriendsCount.SetLocalText(PlayerStateManager.FriendsState.BonusFriendsCount.ToString());
            // The bonus is shown as a percentage, so 0.25 becomes "25%".
            TextBonus       .SetLocalText((PlayerStateManager.State.FriendsBonus * 100).ToString() + "%");

            var UpToBonusParameters = new LocalizedTextParameters();
            UpToBonusParameters.SetText("[#Popups.Gifts.Bonus.Description2]");
            // Both values are rounded to whole percentages before filling the named placeholders
            // of the localized text; for example, 0.05 becomes 5 and 0.5 becomes 50.
            UpToBonusParameters.SetParameter("perFriendBonus", Mathf.RoundToInt(GameSettingsManager.DefaultLocationDefaults.PerFriendBonus * 100).ToString());
            UpToBonusParameters.SetParameter("maxBonus", Mathf.RoundToInt(PlayerStateManager.State.CurrentXPLevel.MaxFriendsBonus * 100).ToString());
            TextUpToBonus   .SetLocalText(UpToBonusParameters);
        }

        protected void SwitchTab(TabItem Tab)
        {
            StartCoroutine(SwitchTabAsync(Tab));
        }
        protected IEnumerator SwitchTabAsync(TabItem Tab)
        {
            // The tab is set at the end of the current frame instead of inside OnEnable itself.
            yield return new WaitForEndOfFrame();
            TabsContainer.SetTab(Tab);
        }

        protected void OnIsConnectedToInternetChanged(bool Status)
        {
            // Acts only while the popup is shown and the connection has been lost; a reconnect, or
            // any change while inactive, does nothing.
            if (gameObject.activeInHierarchy && !Status)
            {
                AutoHide();
                GameScene.ControllerSettings.PopupManager.MustBeOnlinePopup.Show();
            }
        }

        public void OnFacebookConnectClicked()
        {
            // When offline, the popup closes and the player is prompted instead of a login being
            // attempted.
            if (!PlayerStateManager.IsConnectedToInternet)
            {
                ManualHide();
                PlayerStateManager.PromptIfOffline();
                return;
            }

            // Buttons stay disabled during login; success closes the popup and failure re-enables
            // them.
            DisableButtons();
            FacebookManager.AddLoginSuccess(() => { ManualHide(); }, true);
            FacebookManager.AddLoginFailed (() => { RestoreButtons(); });
            FacebookManager.Login();
            this.Wait(RestoreButtons, 2f);
        }

        protected void LoadLeaderboard()
        {
            // The loader stays up until the refresh succeeds. On error the message appears while
            // the content remains hidden.
            ContainerLoader.SetActiveOptimized(true);
            ContainerContent.SetActiveOptimized(false);

            PlayerStateManager.FriendsState.Refresh(OnFriendsLeaderboardComplete, Error =>
            {
                ContainerError.SetActiveOptimized(true);
                TextError.SetLocalText("Error Occurred When Trying To Connect To Server: " + Error.ErrorMessage);
            });
        }

        protected void OnFriendsLeaderboardComplete(FriendsLeaderboardResponse Response)
        {
            // Unity's overloaded equality makes this true once the component is destroyed, so a
            // response that arrives after the popup is gone is dropped.
            if (this == null)
            {
                return;
            }

            // Both pools are swept and CreatedFriends is cleared, so a reload rebuilds the list
            // instead of appending to the previous one.
            FacebookFriendsPooler.Sweep();
            FriendsPooler.Sweep();

            CreatedFriends.Clear();
            var ToCreateFriends = Response.Friends.AsEnumerable();
            
            if (!string.IsNullOrEmpty(FacebookManager.FacebookID))
            {
                // Drops the player's own Facebook entry, because the current player gets a
                // dedicated row below.
                ToCreateFriends = ToCreateFriends.Where(x => !x.HasFacebookID || (x.HasFacebookID && FacebookManager.FacebookID != x.FacebookID));
            }

            var ListToRepresent = new List<object>(ToCreateFriends.Cast<object>());
            // A boxed int marks the current player's place in the list, and its value is the
            // player's own level, which is used for sorting.
            ListToRepresent.Add(PlayerStateManager.State.PlayerLevel);

            // Sorted by level, highest first. OrderByDescending is stable, so ties keep input
            // order and the player's row, appended last, follows friends of equal level. For
            // example, friends at 7 and 3 with the player at 5 give 7, player, 3.
            ListToRepresent.OrderByDescending(x => x.GetType() == typeof(int) ? (int) x : ((FriendLeaderboardItem)x).Stats.PlayerLevel).ToList().ForEach(Item =>
            {
                FriendsPooler.CreateObject<FriendItemUI>(UIItem =>
                {
                    if (Item.GetType() == typeof(int))
                    {
                        UIItem.SetupForCurrentUser();
                    }
                    else
                    {
                        UIItem.SetupForFriend(Item as FriendLeaderboardItem);
                        // Only friend rows are tracked, so the player's row is never part of
                        // send-all.
                        CreatedFriends.Add(UIItem);
                    }
                });
            });

            // Facebook friends who do not play are listed after all leaderboard rows.
            PlayerStateManager.FriendsState.FacebookFriendsNonPlayer.ForEach(Friend =>
            {
                FacebookFriendsPooler.CreateObject<FacebookFriendItemUI>(UIItem =>
                {
                    UIItem.Setup(Friend);
                });
            });

            // Keeps the invite entry below every row just created.
            ContainerInviteFriends.SetAsLastSibling();
            ContainerLoader.SetActiveOptimized(false);
            ContainerContent.SetActiveOptimized(true);
            RefreshSendToAllButton();
            RefreshInbox();
        }

        public void OnSendAllClicked()
        {
            // Selects rows that have a friend entry, are sendable and are not already sending.
            // Keys are PlayerIDs, so two rows with the same PlayerID make ToDictionary throw.
            var SendableFriends = CreatedFriends
                .Where(x => x.Represent != null && x.IsAvailableGifting && !x.IsSendingGift)
                .ToDictionary(x => x.Represent.PlayerID, x => x);

            Action<bool> IsSendingGiftForList = (Value) =>
            {
                SendableFriends.ForEach(Item =>
                {
                    Item.IsSendingGift = Value;
                });
            };
            Action GiftSentForList = () =>
            {
                SendableFriends.ForEach(Item =>
                {
                    Item.Represent.OriginalItem.OnGiftSent();
                    Item.RefreshTimer();
                });
            };


            // Every selected row switches to its sending layout before the single batched request
            // goes out.
            IsSendingGiftForList(true);

            ServerManager
                .Create<FriendsSendGift, FriendsSendGiftResponse>()
                .AddFriendIDs(SendableFriends.Keys)
                .Call((Request, Response) =>
                {

                    // OnGiftSent updates each entry before RefreshTimer recomputes its countdown;
                    // then the sending flags drop and the button is re-evaluated.
                    GiftSentForList();
                    IsSendingGiftForList(false);
                    RefreshSendToAllButton();

                    // Counters grow by the batch size; for example, three selected friends add 3
                    // to TotalGiftsSent and report 3 gifts.
                    PlayerStateManager.CurrentLocationState.TotalGiftsSent += SendableFriends.Count;
                    AchievementManager.Processor.OnGiftSent(SendableFriends.Count);
                    AnalyticsManager.GiftSent(SendableFriends.Keys.ToList());
                },
                Error =>
                {
                    IsSendingGiftForList(false);
                    RefreshSendToAllButton();
                });

            // The button is hidden at once; the success or error callback shows it again through
            // RefreshSendToAllButton if any row is still sendable.
            ContainerSendGiftsAllFriends.SetActiveOptimized(false);
        }

        public void RefreshSendToAllButton()
        {
            // Visible while at least one friend row is sendable; rows that are currently sending
            // still count.
            var HasAnyToSendTo = CreatedFriends.Any(x => x.IsAvailableGifting);

            ContainerSendGiftsAllFriends.SetActiveOptimized(HasAnyToSendTo);
        }

        public void RefreshInbox()
        {
            // The inbox is rebuilt from scratch on each call, with one row per gift in player
            // state.
            InboxItemPooler.Sweep();

            PlayerStateManager.FriendsState.Gifts.ForEach(Item =>
            {
                InboxItemPooler.CreateObject<InboxItemUI>(UIItem =>
                {
                    UIItem.Setup(Item);
                });
            });

            RefreshInboxLayout();
        }

        public void RefreshInboxLayout()
        {
            // Shows the inbox list when GiftCount is positive, and the empty-inbox placeholder
            // otherwise.
            var HasAnyToSendTo = PlayerStateManager.FriendsState.GiftCount.Value > 0;


            ContainerInboxContent.SetActiveOptimized(HasAnyToSendTo);
            ContainerInboxNoContent.SetActiveOptimized(!HasAnyToSendTo);
        }

        public void InviteWithFacebook()
        {
            // No recipients are passed; when the invite callback runs, the leaderboard is reloaded
            // from the server.
            FacebookManager.Invite(null, To =>
            {
                LoadLeaderboard();
            });
        }

        /// <summary>
        /// Zenject supplies every manager here; OnEnable and the pooler properties depend on them
        /// being set.
        /// </summary>
        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager,
                              PlayerStateManager  playerStateManager,
                              AchievementManager  achievementManager,
                              AnalyticsManager    analyticsManager,
                              FirebaseManager     firebaseManager,
                              FacebookManager     facebookManager,
                              ServerManager       serverManager,
                              DiContainer         diContainer,
                              GameScene           gameScene)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager  = playerStateManager;
            AchievementManager  = achievementManager;
            AnalyticsManager    = analyticsManager;
            FirebaseManager     = firebaseManager;
            FacebookManager     = facebookManager;
            ServerManager       = serverManager;
            DiContainer         = diContainer;
            GameScene           = gameScene;
        }
    }
}
