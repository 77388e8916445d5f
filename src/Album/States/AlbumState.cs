/*
 * Records one album the player owns. The ID, transaction and purchase time are persisted, while
 * the cooldown is computed at runtime. Refresh works out the remaining cooldown from the matching
 * AlbumSetting and publishes it through a lazily created reactive property. RefreshDownloadURL
 * asks the server for an access URL only when no album setting with this ID carries a download
 * URL, and it stores the reply in DownloadURL.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UniRx;
using Zenject;
using UnityEngine;
using TMPro;
using MelleVel.Album.Settings;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings;
using MelleVel.GameTime;
using MelleVel.Utils;

namespace MelleVel.Album.States
{
    public class AlbumState
    {
        [JsonProperty("id")]
        public string AlbumID { get; set; }

        [JsonProperty("transactionID")]
        public string TransactionID { get; set; }

        /// <summary>
        /// The public DownloadURL accessor creates an empty property when none was loaded.
        /// </summary>
        [JsonProperty("downloadURL")]
        protected ReactiveProperty<string> mDownloadURL { get; set; }

        [JsonIgnore]
        public ReactiveProperty<string> DownloadURL { get { if (mDownloadURL == null) mDownloadURL = new ReactiveProperty<string>(); return mDownloadURL; } }
        
        [JsonProperty("purchasedAt")]
        public long PurchasedTime { get; set; }

        [JsonIgnore]
        public long CoolDownTimeLeft { get; protected set; }

        [JsonIgnore]
        public ReactiveProperty<long> mCoolDownTimeLeftReactive { get; set; }

        [JsonIgnore]
        public ReactiveProperty<long> CoolDownTimeLeftReactive
        {
            get
            {
                if (mCoolDownTimeLeftReactive == null)
                    mCoolDownTimeLeftReactive = new ReactiveProperty<long>(this.CoolDownTimeLeft);

                return mCoolDownTimeLeftReactive;
            }
        }

        /// <summary>
        /// For example, with PurchasedTime 5000, a cooldown of 300 and a time of 5200, 100 is left;
        /// from 5300 on the result stays at 0. When the setting has no cooldown, both values keep
        /// their previous state.
        /// </summary>
        public void Refresh(AlbumSetting Setting)
        {
            if (Setting.HasPurchaseCoolDownTimer)
            {
                long coolDownTime = Setting.PurchaseCoolDownTime;
                long endTime = this.PurchasedTime + coolDownTime;

                CoolDownTimeLeft = Math.Max(0, endTime - TimeManager.Time);

                CoolDownTimeLeftReactive.Value = this.CoolDownTimeLeft;
            }
        }

        public void RefreshDownloadURL()
        {
            var hasUrl = GameSettingsManager.Setting.AlbumSettings.Any(x => x.AlbumID == this.AlbumID && !string.IsNullOrEmpty(x.DownloadURL));
            if (!hasUrl)
            {
                // The result comes back through DownloadURLComplete or DownloadURLFailed.
                ServerManager.Create<AlbumClaim, AlbumClaimResponse>().SetAlbum(this).Call(DownloadURLComplete, DownloadURLFailed);
            }   
        }

        protected void DownloadURLComplete(AlbumClaim Request, AlbumClaimResponse Response)
        {
            DownloadURL.Value = Response.AccessURL;
        }

        /// <summary>
        /// A failure is only logged, and DownloadURL keeps its previous value.
        /// </summary>
        protected void DownloadURLFailed(ServerError Error)
        {
            Diagnostics.LogError2("AlbumState", Error.ErrorCode, Error.ErrorMessage, Error.ResponseStatusCode);
        }

        [Inject, JsonIgnore, NonSerialized]
        protected ServerManager ServerManager;

        [Inject, JsonIgnore, NonSerialized]
        protected GameSettingsManager GameSettingsManager;
    }
}
