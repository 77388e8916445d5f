/*
 * Builds the wildcard request that saves the player's state to "players/state/save".
 * StateSaveAction states whether the client forces a save or loads one chosen conflicting state.
 * SetAction and SetGameData are chainable, and each adds its fields to Data. Prepare then adds the
 * player, device and save ids, plus the Facebook and Game Center ids when they are set. The two
 * managers come from Zenject injection.
 */
using MelleVel.Utils;
using MelleVel.Persisting;
using MelleVel.Facebook;
using System;
using System.Security.Cryptography;
using Newtonsoft.Json;
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Server.Endpoints.Player.Response.StateSaveResponseElements;
using Zenject;

namespace MelleVel.Server.Endpoints.Player
{
	public enum StateSaveActions
	{
		Save,
		Load
	}

	/// <summary>
	/// The constructor is private, so instances come only from ForceSave or ForceLoad.
	/// </summary>
	public class StateSaveAction
	{
		public StateSaveActions Action;
		/// <summary>
		/// Only ForceLoad sets this. It stays null for a forced save.
		/// </summary>
		public ConflictingState SelectedState;
		
		private StateSaveAction()
		{
		}
		
		public static StateSaveAction ForceSave()
		{
			return new StateSaveAction{ Action= StateSaveActions.Save};
		}

		public static StateSaveAction ForceLoad(ConflictingState SelectedState)
		{
			return new StateSaveAction{ Action= StateSaveActions.Load, SelectedState = SelectedState};
		}
	}
	
	public class StateSave : BaseWildcardEndpointRequest<StateSave, StateSaveResponse>
	{
		/// <summary>
		/// Marked NonSerialized and JsonIgnore, so the injected manager is never written into the
		/// request body.
		/// </summary>
		[NonSerialized]
		[Inject]
		[JsonIgnore]
		protected FacebookManager FacebookManager;

		[NonSerialized]
		[Inject]
		[JsonIgnore]
		protected GameCenterManager GameCenterManager;

		public override string Endpoint {
			get {  
				return "players/state/save";
			}
		}

		/// <summary>
		/// The enum name is lowercased, so Save is sent as "save" and Load as "load". A null action
		/// adds nothing and the request is returned unchanged.
		/// </summary>
		public StateSave SetAction(StateSaveAction Action) {
			if (Action != null)
				Data.Add("action", Action.Action.ToString().ToLower());
			// "actionData" carries the Hash of the selected conflicting state. It is present only
			// for a ForceLoad.
			if(Action != null && Action.SelectedState != null)
			{
				Data.Add("actionData", Action.SelectedState.Hash);
			}
			return this;
		}

		public StateSave SetGameData(string gameData) {
			Data.Add("gameData", gameData);
			return this;
		}

		/// <summary>
		/// The social ids are added only when non-empty. The player, device and save ids are always
		/// added, whatever their values.
		/// </summary>
		protected override void Prepare ()
		{
			if (!string.IsNullOrEmpty(FacebookManager.FacebookID))
			{
				Data.Add("facebookID", FacebookManager.FacebookID);	
			}
			if (!string.IsNullOrEmpty(GameCenterManager.GameCenterID))
			{
				Data.Add("gameCenterID", GameCenterManager.GameCenterID);
			}
			Data.Add("playerID", PlayerStateManager.GetPlayerID());
            Data.Add("deviceID", AnalyticsManager.DeviceID);
            Data.Add("deviceName", AnalyticsManager.DeviceName);
			Data.Add("saveID", PlayerStateManager.State.SaveID);
		}
	}
}
