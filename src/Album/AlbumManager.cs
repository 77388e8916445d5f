/*
 * Chooses which album the game shows and handles album purchases. Once game state loads, it
 * refreshes every second and whenever internet status changes. Refresh updates each album setting
 * and picks the first active unpurchased album, or else the most recently purchased one while its
 * cooldown lasts, and publishes the result through ActiveAlbum. Purchase creates or reuses the
 * player's AlbumState, unlocks bundled decorations and republishes PurchasedAlbums; once the skin
 * is loaded and the game scene is active, it opens the download popup. The manager also caches one
 * skin loader per skin ID and routes album clicks to the right popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using System.Linq;
using UniRx;
using MelleVel.IAP;
using MelleVel.Scenes.Game;
using MelleVel.Album.Popups;
using MelleVel.Album.Settings;
using MelleVel.Album.States;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Persisting.Base;
using MelleVel.Scenes;
using MelleVel.Server;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.GameTime;
using MelleVel.Dependency;

namespace MelleVel.Album
{
    public class AlbumManager : BasePersistingSubManager
    {
        #region Core
        protected ReactiveProperty<AlbumSetting> mActiveAlbum;
        public ReactiveProperty<AlbumSetting> ActiveAlbum
        {
            get
            {
                // Created lazily so callers can subscribe at any time; it starts with a null
                // value.
                if (mActiveAlbum == null)
                {
                    mActiveAlbum = new ReactiveProperty<AlbumSetting>();
                }
                return mActiveAlbum;
            }
        }

        protected ItemDecorationManager ItemDecorationManager;
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected DependencyManager DependencyManager;
        protected ServerManager ServerManager;
        protected StageManager StageManager;
        protected DiContainer DiContainer;
        protected TimeManager TimeManager;

        [Inject]
        public void Construct(ItemDecorationManager itemDecorationManager, GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, DependencyManager dependencyManager, ServerManager serverManager, StageManager stageManager, DiContainer diContainer, TimeManager timeManager)
        {
            ItemDecorationManager = itemDecorationManager;
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            DependencyManager = dependencyManager;
            ServerManager = serverManager;
            StageManager = stageManager;
            DiContainer = diContainer;
            TimeManager = timeManager;
        }

        protected AlbumSetting[] PurchasedAlbumArray
        {
            get
            {
                // Rebuilt on each read by filtering all album settings, so it reflects the
                // purchase flags at the moment of the read.
                return GameSettingsManager.Setting.AlbumSettings.Where(x => x.IsPurchased).ToArray();
            }
        }

        protected ReactiveProperty<AlbumSetting[]> mPurchasedAlbums { get; set; }
        public ReactiveProperty<AlbumSetting[]> PurchasedAlbums
        {
            get
            {
                if (mPurchasedAlbums == null)
                {
                    // The property holds a snapshot taken on first access; in this class it is
                    // republished only by Purchase, not by Refresh.
                    mPurchasedAlbums = new ReactiveProperty<AlbumSetting[]>(PurchasedAlbumArray);
                }
                return mPurchasedAlbums;
            }
        }

        public override void OnGameStateLoaded()
        {
            PlayerStateManager.IsConnectedToInternetReactive.Subscribe(OnInternetStatusChanged).AddTo(this);
            // The coroutine runs on this component and calls Refresh once per second for as long
            // as it runs.
            StartCoroutine(RefreshAsync());
            RefreshDownloadURL();
        }

        protected IEnumerator RefreshAsync()
        {
            while(true)
            {
                Refresh();
                yield return new WaitForSeconds(1f);
            }
        }

        public void Refresh()
        {
            // Clears the album while offline and skips the steps below.
            if(!PlayerStateManager.IsConnectedToInternet)
            {
                ActiveAlbum.Value = null;
                return;
            }
            // Each setting refreshes its own state before the selection below reads IsActive,
            // IsPurchased and cooldown values.
            GameSettingsManager.Setting.AlbumSettings.ForEach(Item =>
            {
                Item.Refresh();
            });
            // An active album not yet purchased wins; when several qualify, the first in settings
            // order is chosen.
            AlbumSetting newActiveAlbum = GameSettingsManager.Setting.AlbumSettings.Where(x => x.IsActive && x.IsPurchased == false).FirstOrDefault();
            if (newActiveAlbum != null)
            {
                if (ActiveAlbum.Value != newActiveAlbum)
                {
                    ActiveAlbum.Value = newActiveAlbum;
                }
            }
            else
            {
                // With nothing on sale, the most recently purchased album is picked by
                // PurchasedTime. For example, purchases at times 100 and 200 pick the one at 200,
                // and if its cooldown has run out, ActiveAlbum becomes null instead.
                var purchaseCoolDown = GameSettingsManager.Setting.AlbumSettings.Select(x => new { IsPurchased = x.IsPurchased, Element = x }).Where(x => x.IsPurchased).Select(x => x.Element).OrderByDescending(x => x.AlbumState.PurchasedTime).FirstOrDefault();
                if (purchaseCoolDown != null)
                {
                    if (purchaseCoolDown.AlbumState.CoolDownTimeLeft <= 0)
                    {
                        purchaseCoolDown = null;
                    }
                    if (ActiveAlbum.Value != purchaseCoolDown)
                    {
                        ActiveAlbum.Value = purchaseCoolDown;
                    }
                }else {
                    // When no album is purchased and none is on sale, there is no active album.
                    ActiveAlbum.Value = null;
                }
            }
        }

        protected void OnInternetStatusChanged(bool Status)
        {
            Refresh();
        }
        #endregion

        #region AlbumBundle
        protected Dictionary<string, AlbumBundleSkinLoader> BundleLoaders = new Dictionary<string, AlbumBundleSkinLoader>();
        public AlbumBundleSkinLoader GetAlbumBundleSkinLoader(AlbumSetting Setting)
        {
            // Loaders are keyed by skin ID, so settings that share a SkinID share one loader,
            // which is added as a component on this manager's GameObject.
            if (!BundleLoaders.ContainsKey(Setting.SkinID))
            {
                AlbumBundleSkinLoader ThemeLoader = DiContainer.InstantiateComponent<AlbumBundleSkinLoader>(this.gameObject);
                ThemeLoader.SkinID = Setting.SkinID;
                BundleLoaders.Add(Setting.SkinID, ThemeLoader);
            }
            return BundleLoaders[Setting.SkinID];
        }
        #endregion

        #region Event
        public void OnClick(AlbumSetting Setting)
        {
            if (Setting == null)
            {
                return;
            }
            // Clicks are ignored until the album's skin has loaded.
            if(Setting.SkinBundle.Skin.Value == null)
            {
                return;
            }
            AlbumBundleSkin Bundle = Setting.SkinBundle.Skin.Value;
            // Purchased albums open the download popup; others open the description popup with its
            // price and purchase button.
            if (Setting.IsPurchased == true)
            {
                ShowPopup<AlbumDownloadPopup>(Setting);
            }
            else
            {
                ShowPopup<AlbumDescriptionPopup>(Setting);
            }
        }

        public void ShowPopup<T>(AlbumSetting Setting) where T : BaseAlbumPopup
        {
            // Outside the game scene, no popup is shown and the call does nothing.
            if (StageManager.ActiveScene is GameScene)
            {
                var GameScene = StageManager.ActiveScene as GameScene;
                T Popup = GameScene.ControllerSettings.PopupManager.GetAlbumPopup<T>(Setting);
                Popup.Show();
            }
        }
        #endregion

        #region Url
        public void RefreshDownloadURL()
        {
            // Only states with an empty download URL are asked to refresh it; ToList copies the
            // matches before iterating.
            PlayerStateManager.State.AlbumCollectionState.ItemState.Where(x => string.IsNullOrEmpty(x.DownloadURL.Value)).ToList().ForEach(Item =>
            {
                Item.RefreshDownloadURL();
            });
        }
        #endregion

        #region Purchasing
        public void Purchase(AlbumSetting Setting, IReceiptValidationResponse Info)
        {
            string TransactionID = string.Empty;
            // Without validation info, the transaction ID stays empty.
            if (Info != null)
            {
                TransactionID = Info.TransactionID;
            }
            AlbumState State = null;
            var itemStates = PlayerStateManager.State.AlbumCollectionState.ItemState;
            var selectedStatte = itemStates.Where(x => x.AlbumID == Setting.AlbumID);
            bool stateAlreadyCreated = selectedStatte.Count() > 0;
            // A repeated purchase of the same album reuses its existing state and keeps its
            // original PurchasedTime and TransactionID.
            if (!stateAlreadyCreated)
            {
                AlbumState NewState = DependencyManager.Create<AlbumState>();
                NewState.AlbumID = Setting.AlbumID;
                NewState.TransactionID = TransactionID;
                NewState.PurchasedTime = TimeManager.Time;
                itemStates.Add(NewState);
                NewState.RefreshDownloadURL();
                NewState.Refresh(Setting);
                State = NewState;
            }else {
                State = selectedStatte.FirstOrDefault();
            }

            // Empty decoration IDs are skipped, and IDs with no matching ItemID in the collection
            // are dropped, so only decorations found in the collection are unlocked.
            var BundledIDs = Setting.BundledDecorations.Where(x => string.IsNullOrEmpty(x) == false).Select(x => ItemDecorationManager.ItemCollectionSetting.Where(i => i.ItemID == x).FirstOrDefault()).Where(x => x != null).ToList();
            BundledIDs.ForEach(Item =>
            {
                ItemDecorationManager.Unlock(Item);
            });
            StartCoroutine(PurchaseComplete(Setting, State));
            // Assigning a new array republishes the purchased list, which rebuilds the small icon
            // row.
            PurchasedAlbums.Value = PurchasedAlbumArray;
        }

        protected IEnumerator PurchaseComplete(AlbumSetting Setting, AlbumState State)
        {
            // Waits, polling once a second, first for the skin to load and then for the game scene
            // to be active, before showing the download popup.
            while(Setting.SkinBundle.Skin.Value == null)
            {
                yield return new WaitForSeconds(1f);
            }
            while (StageManager.ActiveScene is GameScene == false)
            {
                yield return new WaitForSeconds(1f);
            }
            ShowPopup<AlbumDownloadPopup>(Setting);
        }
        #endregion
    }
}
