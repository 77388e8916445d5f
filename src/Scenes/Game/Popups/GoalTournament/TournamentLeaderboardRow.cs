/*
 * Displays one leaderboard entry. LoadProfilePicture first sets a default sprite chosen from the
 * player id, then requests the Facebook avatar when an id is present, and moves and scales the
 * picture only if that load succeeds. SetTextColor recolors every text element in the row.
 */
using MelleVel.Persisting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Scenes.Game.Popups.GoalTournament
{
    public class TournamentLeaderboardRow : MonoBehaviour
    {
        public Image Background = null;
        public Image ProfilePicture = null;
        public Sprite[] DefaultProfilePictures = null;

        public TextMeshProUGUI RankLabel = null;
        public TextMeshProUGUI NameLabel = null;
        public TextMeshProUGUI ScoreLabel = null;

        public void LoadProfilePicture(DownloadManager DownloadManager, string playerId, string facebookId)
        {
            if (ProfilePicture == null || ProfilePicture.gameObject == null)
                return;

            // A missing or "-" id gets a black placeholder picture. A null id is hashed as an
            // empty one below.
            ProfilePicture.color = string.IsNullOrEmpty(playerId) || playerId == "-" ? Color.black : Color.white;
            // The sprite index is the absolute hash modulo the sprite count, so an id with a given
            // hash always gets the same default picture.
            ProfilePicture.sprite = DefaultProfilePictures[Mathf.Abs((playerId ?? string.Empty).GetHashCode()) % DefaultProfilePictures.Length];
            // The default picture is offset downwards by 7 units at normal scale, and a successful
            // avatar load moves it back to 0 and enlarges it to 1.1.
            ProfilePicture.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -7.0f);
            ProfilePicture.transform.localScale = new Vector3(1f,1f,1f);

            if (!string.IsNullOrEmpty(facebookId))
            {
                DownloadManager.LoadAvatar(facebookId, ProfilePicture, null, s =>
                {
                    // The callback returns early when no result came back or the picture was
                    // destroyed while loading.
                    if(s == null || ProfilePicture == null || ProfilePicture.gameObject == null)
                        return;
                    
                    ProfilePicture.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 0.0f);
                    ProfilePicture.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                });
            }
        }

        public void SetTextColor(Color c)
        {
            // All text components under the row are recolored, including rank, name, score and any
            // other label.
            TextMeshProUGUI[] all = GetComponentsInChildren<TextMeshProUGUI>();

            foreach(TextMeshProUGUI t in all)
            {
                t.color = c;
            }
        }
    }
}
