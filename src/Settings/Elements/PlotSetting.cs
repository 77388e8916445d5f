/*
 * Describes one plot as loaded from JSON: its index, unlock price, milestones and three lists of
 * card settings. The card lists sit in protected JSON-bound properties. Each is exposed through a
 * getter that creates an empty list on first access, so reading it never yields null even when the
 * JSON omits the key. PlotSettingConverter handles deserialization so that each card can be
 * pointed back at its owning plot after loading.
 */
using MelleVel.Collections;
using MelleVel.DataTypes;
using MelleVel.Settings.Elements.Cards.Plot;
using MelleVel.Settings.Elements.Milestones;
using MelleVel.Settings.Elements.Serialization;
using MelleVel.Utils.Attributes;
using Newtonsoft.Json;

namespace MelleVel.Settings.Elements
{
    [JsonConverter(typeof(PlotSettingConverter))]
    public class PlotSetting
    {
        [JsonProperty("index")]
        public int Index { get; set; }
        
        [JsonProperty("unlockPrice")]
        public Currency UnlockPrice { get; set; }
	
        [JsonProperty("milestoneSettingCollection")]
        public MilestoneSettingCollection MilestoneSettingCollection { get; set; }
	
        /// <summary>
        /// Bound to the plotMoneyCardSettingCollection key even though the public accessor is named
        /// CoinCards. Changing the JsonProperty string changes which JSON data is loaded here.
        /// </summary>
        [JsonProperty("plotMoneyCardSettingCollection")]
        protected BaseListCollection<PlotMoneyCardSetting> mCoinCards { get; set; }
	
        [JsonIgnore]
        public BaseListCollection<PlotMoneyCardSetting> CoinCards
        {
            get
            {
                if (mCoinCards == null)
                {
                    mCoinCards = new BaseListCollection<PlotMoneyCardSetting>();
                }

                return mCoinCards;
            }
        }

        [JsonProperty("plotSeedCardSettingCollection")]
        protected BaseListCollection<PlotSeedCardSetting> mCashCards { get; set; }
	
        [JsonIgnore]
        public BaseListCollection<PlotSeedCardSetting> CashCards
        {
            get
            {
                if (mCashCards == null)
                {
                    mCashCards = new BaseListCollection<PlotSeedCardSetting>();
                }

                return mCashCards;
            }
        }

        [JsonProperty("plotGoldBarCards")]
        protected BaseListCollection<PlotGoldBarCardSetting> mGoldBarCards { get; set; }
	
        [JsonIgnore]
        public BaseListCollection<PlotGoldBarCardSetting> GoldBarCards
        {
            get
            {
                if (mGoldBarCards == null)
                {
                    mGoldBarCards = new BaseListCollection<PlotGoldBarCardSetting>();
                }

                return mGoldBarCards;
            }
        }
    }
    
    /// <summary>
    /// Registers this list type under the name PlotSettingCollection through ListDefination; the
    /// class adds nothing to its base.
    /// </summary>
    [ListDefination("PlotSettingCollection", typeof(PlotSetting))]
    public class PlotSettingCollection : BaseListCollection<PlotSetting>
    {
        
    }
}
