/*
 * Deserializes PlotSetting objects, then sets each money, seed and gold-bar card's PlotSetting to
 * the plot that owns it; it is never used for writing because CanWrite is false.
 */
using MelleVel.Settings.Elements.Cards.Plot;
using Newtonsoft.Json;
using System;

namespace MelleVel.Settings.Elements.Serialization
{
    public class PlotSettingConverter : JsonConverter
    {
        public override bool CanWrite { get { return false; } }
        
        public override bool CanConvert(Type objectType)
        {
            return typeof(PlotSetting).IsAssignableFrom(objectType);
        }
        
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Unlike the business converter, this always goes through Activator.CreateInstance, so
            // the target type needs a public parameterless constructor.
            var target = Activator.CreateInstance(objectType);
            serializer.Populate(reader, target);

            var plotSetting = target as PlotSetting;

            // The lazy card getters return empty lists when the JSON had none, so in that case
            // these loops simply do nothing.
            foreach (PlotMoneyCardSetting cardSetting in plotSetting.CoinCards)
            {
                cardSetting.PlotSetting = plotSetting;
            }

            foreach (PlotSeedCardSetting cardSetting in plotSetting.CashCards)
            {
                cardSetting.PlotSetting = plotSetting;
            }
            
            foreach (PlotGoldBarCardSetting cardSetting in plotSetting.GoldBarCards)
            {
                cardSetting.PlotSetting = plotSetting;
            }

            return target;
        }
        
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { serializer.Serialize(writer, value); }
    }
}
