/*
 * Saves one decoration item's state by ItemID: remaining cooldown and whether it was purchased.
 * Each value is a reactive property created on first read, starting at 0 or false, when the save
 * lacks it.
 */
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

namespace MelleVel.ItemDecoration.State
{
    public class ItemState
    {

        [JsonProperty("itemID")]
        public string ItemID { get; set; }

        [JsonProperty("coolDownTimeLeft")]
        protected ReactiveProperty<double> mCoolDownTimeLeft { get; set; }
        [JsonIgnore]
        public ReactiveProperty<double> CoolDownTimeLeft
        {
            get
            {
                if (mCoolDownTimeLeft == null)
                {
                    mCoolDownTimeLeft = new ReactiveProperty<double>(0);
                }
                return mCoolDownTimeLeft;
            }
        }


        [JsonProperty("purchased")]
        protected ReactiveProperty<bool> mPurchased { get; set; }
        [JsonIgnore]
        public ReactiveProperty<bool> Purchased
        {
            get
            {
                if (mPurchased == null)
                {
                    mPurchased = new ReactiveProperty<bool>(false);
                }
                return mPurchased;
            }
        }
    }
}
