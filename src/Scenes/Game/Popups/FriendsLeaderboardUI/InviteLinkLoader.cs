/*
 * Button handler that shares an invite link through Firebase while a loading spinner shows on the
 * button, and that hides itself whenever it is enabled before Firebase has initialized.
 */
using System.Collections.Generic;
using MelleVel.Assets;
using MelleVel.Extensions;
using MelleVel.Persisting;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.FriendsLeaderboardUI
{
	public class InviteLinkLoader : MonoBehaviour
	{
		public GameObject Loader;
		
		protected AnalyticsManager AnalyticsManager;
		protected FirebaseManager FirebaseManager;
		protected AssetResources AssetResources;
		
		/// <summary>
		/// Looked up with GetComponent on every access, not cached.
		/// </summary>
		public Button button => GetComponent<Button>();

		private void OnEnable()
		{
			if (!FirebaseManager.FirebaseInitialized)
			{
				gameObject.SetActiveOptimized(false);
			}
		}

		/// <summary>
		/// The button is greyed out with the disable material and turned off until the share
		/// callback runs, so it cannot be tapped again meanwhile. The spinner is moved under the
		/// button and centred on it. The callback undoes each step and sends the returned message
		/// as a LinkInvite analytics event.
		/// </summary>
		public void OnInviteFriends()
		{
			button.image.material = AssetResources.UIDisableMaterial;
			button.enabled = false;
			Loader.transform.SetParent(button.transform);
			Loader.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			Loader.SetActiveOptimized(true);
			
			FirebaseManager.ShareInviteURL(Message =>
			{
				button.image.material = null;
				button.enabled = true;
				Loader.SetActiveOptimized(false);
				AnalyticsManager.SendEvent("LinkInvite", new Dictionary<string, object>
				{
					{"Message", Message}
				});
			});
		}

		[Inject]
		public void Construct(AnalyticsManager analyticsManager, FirebaseManager firebaseManager, AssetResources assetResources)
		{
			AnalyticsManager = analyticsManager;
			FirebaseManager = firebaseManager;
			AssetResources = assetResources;
		}
	}
}
