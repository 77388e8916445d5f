/*
 * Fills one leaderboard row from either a friend entry or the current player. The parameterless
 * Setup reads the Facebook ID, strain counts and level from Represent. When Represent is null it
 * falls back to no ID, no counts and level 1, and either way it hands the values to the
 * three-argument Setup. That overload resets the avatar, toggles the Facebook badge and strain
 * block, writes the level, requests the avatar, and finishes with LoadFriendName. Subclasses
 * supply Represent, and Zenject fills the three managers through Construct.
 */
using System.Collections.Generic;
using System.Linq;
using MelleVel.Assets;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.State;
using MelleVel.State.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.FriendsLeaderboardUI
{
    public abstract class BaseLeaderboardItem : MonoBehaviour
    {
        public TextMeshProUGUI TextFriendName;
        public Image           ImageFriendAvatar;
        public GameObject      ContainerFacebookIcon;
        public GameObject[]    ContainerStrain;
        public TextMeshProUGUI TextCommonStrain;
        public TextMeshProUGUI TextUncommonStrain;
        public TextMeshProUGUI TextRareStrain;
        public TextMeshProUGUI TextEliteStrain;
        public TextMeshProUGUI TextLegendaryStrain;
        public GameObject[]    ContainerRank;
        public TextMeshProUGUI TextRank;


        protected FriendsLeaderboardPopup mParentPopup;

        public FriendsLeaderboardPopup ParentPopup
        {
            get
            {
                // The lookup result is cached once found; a null result is not cached, so a row
                // outside any popup searches again on every access.
                if (mParentPopup == null)
                {
                    mParentPopup = GetComponentInParent<FriendsLeaderboardPopup>();
                }

                return mParentPopup;
            }
        }

        public abstract Friends.FriendLeaderboardItem Represent { get; }

        protected PlayerStateManager PlayerStateManager;
        protected DownloadManager    DownloadManager;
        protected AssetResources     AssetResources;

        protected void LoadFriendName()
        {
            // A null Represent stands for the current player, who is shown by the stored nickname,
            // or by "Me" when that nickname is null or empty.
            if (Represent == null)
            {
                var NickName = "Me";
                var Nickname = PlayerStateManager.State.Nickname;
                if (!string.IsNullOrEmpty(Nickname))
                {
                    NickName = Nickname;
                }

                TextFriendName.SetLocalText(NickName);
                return;
            }

            // "Anonymous" is written first so it shows until the GetName callback supplies the
            // Facebook name, if that callback runs later. The order of preference is nickname,
            // then Facebook name, then the raw PlayerID.
            TextFriendName.SetLocalText("Anonymous");
            if (Represent.HasNickname)
            {
                TextFriendName.SetLocalText(Represent.Nickname);
            }
            else if (Represent.HasFacebookID && Represent.OriginalItem != null)
            {
                Represent.OriginalItem.GetName(Name => { TextFriendName.SetLocalText(Name); });
            }
            else
            {
                TextFriendName.SetLocalText(Represent.PlayerID);
            }
        }

        protected void Setup()
        {
            var FacebookID     = (string) null;
            var Status         = (Dictionary<BusinessTreeTypes, int>) null;
            var PlayerLevel    = 1;

            if (Represent != null)
            {
                FacebookID    = Represent.FacebookID;
                Status        = Represent.Stats.StrainStatus;
                PlayerLevel   = Represent.Stats.PlayerLevel;
            }

            Setup(FacebookID, Status, PlayerLevel);
        }

        protected void Setup(string FacebookID, Dictionary<BusinessTreeTypes, int> Status, int PlayerLevel)
        {
            // True only when the counts add up to more than zero. For example, {Common: 2, the
            // rest 0} sums to 2 and shows the block, while a null dictionary or all zeros hides
            // it.
            var HasAnyStrain = Status != null && Status.Sum(x => x.Value) > 0;

            // Reset to the default picture before any download, so a reused row does not keep the
            // previous player's avatar when this one has no Facebook ID.
            ImageFriendAvatar.sprite = AssetResources.DefaultProfileSprite;

            var RepresentsUser = !string.IsNullOrEmpty(FacebookID);

            ContainerFacebookIcon.SetActiveOptimized(RepresentsUser);
            ContainerStrain      .SetActiveOptimized(HasAnyStrain);

            // Status must hold all five tiers at this point; a missing key makes the indexer throw
            // KeyNotFoundException.
            if (HasAnyStrain)
            {
                TextCommonStrain   .SetLocalText(Status[BusinessTreeTypes.Common]   .ToString());
                TextUncommonStrain .SetLocalText(Status[BusinessTreeTypes.Uncommon] .ToString());
                TextRareStrain     .SetLocalText(Status[BusinessTreeTypes.Rare]     .ToString());
                TextEliteStrain    .SetLocalText(Status[BusinessTreeTypes.Elite]    .ToString());
                TextLegendaryStrain.SetLocalText(Status[BusinessTreeTypes.Legendary].ToString());
            }


            TextRank.SetLocalText(PlayerLevel.ToString());

            if (RepresentsUser)
            {
                DownloadManager.LoadAvatar(FacebookID, ImageFriendAvatar);
            }

            // Runs last, and reads Represent again instead of using the arguments passed here.
            LoadFriendName();
        }

        /// <summary>
        /// Called by Zenject on injection; until then the three manager fields are null and Setup
        /// cannot run.
        /// </summary>
        [Inject]
        public void Construct(PlayerStateManager playerStateManager,
                              DownloadManager    downloadManager,
                              AssetResources     assetResources)
        {
            PlayerStateManager = playerStateManager;
            DownloadManager    = downloadManager;
            AssetResources     = assetResources;
        }
    }
}
