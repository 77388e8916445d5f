/*
 * Base for location cards whose skin comes from a downloadable bundle. Setup stores the setting,
 * requests the skin prefab load and subscribes to the bundle's download progress and skin.
 * Progress updates a text. When a non-null skin arrives, the card shows its travel icon, records
 * the skin and refreshes availability. Until then the card cannot be visited, and a separate icon
 * download fills in the icon.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Location.Setting;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Elements;


namespace MelleVel.Location.Popups.SelectLocationElements
{
	public abstract class BaseRemoteLocationCard<TSkin> : BaseLocationCard where TSkin : GameSkin
	{
		public				GameObject				ContainerIconLoader;
		public				GameObject				ContainerLoader;
		public				TextMeshProUGUI			TextDownloadProgress;
		
		protected			IDisposable				DownloadSubscriber;
		protected			IDisposable				SkinSubscriber;

		protected override bool		CanVisitLocation
		{
			get{ return IsSkinLoaded && base.CanVisitLocation;}
		}
		
		protected virtual bool						IsSkinLoaded							{ get{ return LoadedSkin != null;}}
		
		protected BaseSkinnedLocationSetting<TSkin>	BaseSetting			{ get; set;}
		protected TSkin								LoadedSkin			{ get; private set;}

		protected void Setup( BaseSkinnedLocationSetting<TSkin> Setting)
		{
			// Must be set before Refresh, which reads BaseSetting.SkinBundle.
			BaseSetting = Setting;
			LocationManager.LocationBundlesManager.LoadPrefab<BaseSkinnedLocationSetting<TSkin>, TSkin>( Setting, null, null, null, null);
			
			Refresh();
		}
		
		protected override void Refresh()
		{
			// Unlike the base Refresh, this resubscribes to the bundle; availability is refreshed
			// later from OnSkinLoaded.
			SetDownloadSubscriber(	BaseSetting.SkinBundle);
		}
		
		protected void SetDownloadProgressText( string Text)
		{
			TextDownloadProgress.SetLocalText(Text);
		}

		protected void SetDownloadSubscriber( LocationBundle<TSkin> Skin)
		{
			ImageIcon		.SetActiveOptimized(	false);
			ContainerLoader			.SetActiveOptimized(	true);
			ContainerAvailable		.SetActiveOptimized(	false);
			ContainerNotAvailable	.SetActiveOptimized(	false);
			
			// Old subscriptions are disposed first so that repeated refreshes do not stack
			// handlers.
			ClearSubcriber(DownloadSubscriber);
			ClearSubcriber(SkinSubscriber);
			
			DownloadSubscriber = Skin.DownloadProgress.Subscribe(DownloadProgressChanged).AddTo(this);
			SkinSubscriber = Skin.Skin.Subscribe(DownloadSkinChanged).AddTo(this);
		}
		
		
		protected void DownloadProgressChanged(float Progress)
		{
			if (Progress <= 0f)
			{
				SetDownloadProgressText("Waiting");
			}
			else if (Progress >= 1f)
			{
				SetDownloadProgressText("Loading");
				ClearSubcriber(DownloadSubscriber);
			}
			else
			{
				// Example: 0.456 shows "46%". At 1 or more, the progress subscription is dropped
				// instead.
				SetDownloadProgressText((Progress*100f).ToString("n0")+"%");
			}
		}
		
		protected void DownloadSkinChanged(TSkin Skin)
		{
			if (Skin != null)
			{
				ClearSubcriber(SkinSubscriber);

				SetIcon(Skin.DestinationTravelIcon);
				OnSkinLoaded( Skin);
				
				ContainerLoader.SetActiveOptimized(false);
			}
			else
			{
				// While the skin is still null, the icon is fetched separately through the
				// external assets.
				LocationManager.ExternalAssets.DownloadIcon(BaseSetting, SetIcon, () => {});
			}
		}
		
		protected override void SetIcon(Sprite pIcon)
		{
			base.SetIcon(pIcon);
			ImageIcon.SetActiveOptimized(true);
			ContainerIconLoader.SetActiveOptimized(false);
		}

		protected virtual void OnSkinLoaded(TSkin Skin)
		{
			LoadedSkin = Skin;
			SetIcon( Skin.DestinationTravelIcon);

			// Calls BaseLocationCard.Refresh directly, which only updates the availability
			// containers and does not resubscribe, even in subclasses that override Refresh.
			base.Refresh();
		}
		
	}
}
