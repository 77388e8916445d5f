/*
 * Shows one Facebook friend with an invite button. Setup stores the friend, shows the Facebook ID
 * as the name until the GetName callback supplies the real one, and requests that friend's avatar.
 * OnInviteClicked reads Represent, so Setup must have run first.
 */
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Server.Endpoints.Player.Response;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.FriendsLeaderboardUI
{
    public class FacebookFriendItemUI : MonoBehaviour
    {
        public TextMeshProUGUI TextFriendName;
        public Image           ImageFriendAvatar;

        protected AnalyticsManager   AnalyticsManager;
        protected DownloadManager    DownloadManager;
        protected FacebookManager    FacebookManager;

        public Friends.Friend Represent { get; protected set; }

        public void Setup(Friends.Friend Friend)
        {
            Represent             = Friend;

            TextFriendName.SetLocalText(Friend.FacebookID);
            Friend.GetName(Name => { TextFriendName.SetLocalText(Name); });

            DownloadManager.LoadAvatar(Friend.FacebookID, ImageFriendAvatar);
        }

        public void OnInviteClicked()
        {
            // The ID is wrapped in a one-element array, so each click asks for exactly one
            // invitation.
            FacebookManager.Invite(new [] {Represent.FacebookID});
        }

        [Inject]
        public void Construct(AnalyticsManager   analyticsManager,
                              DownloadManager    downloadManager,
                              FacebookManager    facebookManager)
        {
            AnalyticsManager = analyticsManager;
            DownloadManager  = downloadManager;
            FacebookManager  = facebookManager;
        }
    }
}
