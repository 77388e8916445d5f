/*
 * Holds the per-boulder state objects, serialized as the "boulderStates" list, while the injected
 * managers stay out of JSON. States creates the list on demand, so data without that key still
 * works. CreateBoulderState returns an existing entry for a boulder ID instead of adding a
 * duplicate. DependencyManager must be injected before it can create one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Boulder.Setting;
using MelleVel.Boulder.Popups;
using Newtonsoft.Json;
using Zenject;
using MelleVel.Collections;
using MelleVel.Dependency;
using MelleVel.Settings;
using MelleVel.State;

namespace MelleVel.Boulder.State
{
    public class BoulderStates
    {
        [JsonProperty("boulderStates")]
        protected List<BoulderState> mStates;

        [NonSerialized, Inject, JsonIgnore]
        public GameSettingsManager GameSettingsManager;

        [NonSerialized, Inject, JsonIgnore]
        public PlayerStateManager PlayerStateManager;

        [NonSerialized, Inject, JsonIgnore]
        public DependencyManager DependencyManager;

        [JsonIgnore]
        public List<BoulderState> States
        {
            get
            {
                if (mStates == null)
                {
                    mStates = new List<BoulderState>();
                }

                return mStates;
            }
        }

        public BoulderState GetBoulderStateByID(string boulderID)
        {
            // Linear scan; returns the first state with this ID, or null.
            return States.Where(x => x.BoulderID == boulderID).FirstOrDefault();
        }

        /// <summary>
        /// For example, a new boulder bought with coins whose setting has UnlockCoolDownTime 60
        /// starts with a cooldown of 60. With a cooldown of 0 or another purchase method, whatever
        /// LoadDefaults set stays. An existing state comes back unchanged and PurchaseMethod is
        /// ignored.
        /// </summary>
        public BoulderState CreateBoulderState(BoulderSetting BoulderSetting, BoulderPurchaseMethod PurchaseMethod)
        {
            var boulderState = GetBoulderStateByID(BoulderSetting.BoulderID);

            if (boulderState == null)
            {
                boulderState = DependencyManager.Create<BoulderState>();
                boulderState.BoulderID = BoulderSetting.BoulderID;
                boulderState.LoadDefaults(BoulderSetting.LocationID);

                if (PurchaseMethod == BoulderPurchaseMethod.Coins && BoulderSetting.UnlockCoolDownTime > 0)
                    boulderState.UnlockCoolDownTimeLeft = new UniRx.ReactiveProperty<double>(BoulderSetting.UnlockCoolDownTime);

                States.Add(boulderState);
            }

            return boulderState;
        }
    }
}
