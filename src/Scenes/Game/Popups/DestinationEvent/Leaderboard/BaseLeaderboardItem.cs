/*
 * Base row for leaderboard entries. Setup writes the nickname cut to NicknameLength characters,
 * then the score, or a dash when the score is zero or below, and then the rank. It shows a default
 * avatar and swaps in the downloaded profile picture only when a Facebook ID is present and the
 * download calls back. The download manager arrives through Construct injection.
 */
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Server.Endpoints.Player.Response;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.DestinationEvent.Leaderboard
{
    public abstract class BaseLeaderboardItem : MonoBehaviour
    {
        public Image DefaultProfile;
        public Image Profile;
        public TextMeshProUGUI Nickname;
        public TextMeshProUGUI Score;
        public TextMeshProUGUI Rank;

        protected DownloadManager DownloadManager;

        /// <summary>
        /// Example: with the default of 13, a 16-character nickname keeps its first 13 characters,
        /// while shorter names are left as they are.
        /// </summary>
        public virtual int NicknameLength
        {
            get { return 13; }
        }

        public virtual void Setup(EventLeaderboardItem LeaderboardItem)
        {
            Nickname.SetLocalText(GetNickname(LeaderboardItem.Nickname));
            if (LeaderboardItem.Score > 0)
            {
                Score.SetLocalText(LeaderboardItem.Score.ToString(true));
            }
            else
            {
                Score.SetLocalText("-");
            }

            Rank.SetLocalText(LeaderboardItem.Rank.ToString());
            
            // Visibility is reset before each load, so a reused row never keeps a previous
            // player's avatar while the new one downloads.
            Profile.SetActiveOptimized(false);
            DefaultProfile.SetActiveOptimized(true);
            if (Profile != null && !string.IsNullOrEmpty(LeaderboardItem.FacebookID))
            {
                // The swap to the real picture happens only in the load callback, so the default
                // avatar stays if the load never reports back.
                DownloadManager.LoadAvatar(LeaderboardItem.FacebookID, Profile, null, m =>
                {
                    Profile.SetActiveOptimized(true);
                    DefaultProfile.SetActiveOptimized(false);
                });
            }
        }

        private string GetNickname(string RawNickname)
        {
            // A null or empty nickname is shown as an empty string rather than failing on Length.
            if (string.IsNullOrEmpty(RawNickname))
                return string.Empty;

            if (RawNickname.Length > NicknameLength)
                return RawNickname.Substring(0, NicknameLength);

            return RawNickname;
        }

        [Inject]
        public void Construct(DownloadManager DownloadManager)
        {
            this.DownloadManager = DownloadManager;
        }
    }
}
