/*
 * Keeps the player's Facebook profile in a memory cache backed by a serialized string in
 * PlayerPrefs. Load fetches id and name from the Graph API and passes them to analytics only,
 * without touching ActiveProfile. Construct must inject both managers before ActiveProfile or Load
 * is used.
 */
using Facebook.Unity;
using MelleVel.Dependency;
using MelleVel.Persisting;
using UnityEngine;
using Zenject;

namespace MelleVel.Facebook.Elements {
    public class FacebookProfileManager {

		public const string profileKey = "fbProfile";

		protected bool BusyLoading;

		protected FacebookProfile CachedProfile;

		protected AnalyticsManager AnalyticsManager;
		protected DependencyManager DependencyManager;

		public FacebookProfile ActiveProfile {
			get {
				// The cache wins, so PlayerPrefs is read again only after Discard or a null
				// assignment clears it.
				if (CachedProfile != null) {
					return CachedProfile;
				}

				var Json = PlayerPrefs.GetString(profileKey, null);

				if (!string.IsNullOrEmpty(Json))
				{
					try
					{
						// A stored string that fails to deserialize is ignored, and null is
						// returned, while the stored value stays in place.
						CachedProfile = DependencyManager.Deserialize<FacebookProfile>(Json);
						return CachedProfile;
					}
					catch
					{

					}
				}

				return null;
			}

			set {
				try
				{
					// The cache is assigned before serializing, so it holds the new value even if
					// serialization throws.
					CachedProfile = value;
					var Content = DependencyManager.Serialize(value);
					PlayerPrefs.SetString(profileKey, Content);
				}
				catch
				{

				}
			}
		}

		public void Load() {

			// Drops overlapping calls while a request is in flight; the callback resets the flag
			// whatever the result.
			if (BusyLoading) {
				return;
			}

			BusyLoading = true;

			FB.API("me?fields=id,name", HttpMethod.GET, Result =>{

				if (Result.ResultDictionary != null)
				{

					// Both keys are required; a result lacking either never reaches LoadComplete.
					if (Result.ResultDictionary.ContainsKey("id") && Result.ResultDictionary.ContainsKey("name"))
					{

						var ID = Result.ResultDictionary["id"].ToString();
						var Name = Result.ResultDictionary["name"].ToString();

						var Profile = new FacebookProfile()
						{
							ID = ID,
							Name = Name,
						};

						LoadComplete(Profile);
					}
				}

				BusyLoading = false;

			}, null);
		}

		protected void LoadComplete(FacebookProfile Profile) {
			AnalyticsManager.SavePlayerFacebook(Profile);
		}

		public void Discard() {
			CachedProfile = null;

			if (PlayerPrefs.HasKey(profileKey)) {
				PlayerPrefs.DeleteKey(profileKey);
			}
		}


		[Inject]
		public void Construct(AnalyticsManager analyticsManager, DependencyManager dependencyManager) {
			AnalyticsManager = analyticsManager;
			DependencyManager = dependencyManager;
		}
    }
}
