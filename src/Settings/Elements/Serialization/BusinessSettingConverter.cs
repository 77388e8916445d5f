/*
 * Deserializes BusinessSetting objects, then links every money, seed and gold-bar card back to the
 * setting that holds it. CanWrite is false, so Json.NET never uses this converter for writing and
 * serializes these objects by its default path.
 */
using MelleVel.Settings.Elements.Cards.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace MelleVel.Settings.Elements.Serialization
{
	public class BusinessSettingConverter : JsonConverter
	{
		public override bool CanWrite { get { return false; } }
		public override bool CanConvert(Type objectType) { return typeof(BusinessSetting).IsAssignableFrom(objectType); }
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer Serializer)
		{
			var target = default(object);
			// The instance comes from the contract's override creator, else its default creator,
			// else Activator.CreateInstance, which needs a public parameterless constructor.
			var contract = Serializer.ContractResolver.ResolveContract(objectType);
			if (contract is JsonObjectContract) {
				var objectContract = (JsonObjectContract)contract;
				if (objectContract.OverrideCreator != null) {
					target = objectContract.OverrideCreator();
				} else {
					if (objectContract.DefaultCreator != null) {
						target = objectContract.DefaultCreator();
					}
				}
			}
			target = target ?? Activator.CreateInstance(objectType);
			Serializer.Populate(reader, target);
			
			// The back-links can only be set after Populate, because Populate is what fills the
			// card lists. The cast relies on CanConvert admitting only BusinessSetting types.
			var businessSetting = target as BusinessSetting;
			
			foreach (BusinessMoneyCardSetting cardSetting in businessSetting.CoinCards)
			{
				cardSetting.BusinessSetting = businessSetting;
			}
			
			foreach (BusinessSeedCardSetting cardSetting in businessSetting.CashCards)
			{
				cardSetting.BusinessSetting = businessSetting;
			}
			
			foreach (BusinessGoldBarCardSetting cardSetting in businessSetting.GoldBarCards)
			{
				cardSetting.BusinessSetting = businessSetting;
			}
			
			return target;
		}
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { serializer.Serialize(writer, value); }
	}
}
