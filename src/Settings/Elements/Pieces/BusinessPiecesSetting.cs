/*
 * Groups five rarity-tier BusinessPiecesRaritySetting entries, each bound to its own JSON key, and
 * lets callers fetch the one that matches a BusinessTreeTypes value.
 */
using MelleVel.State.Elements;
using Newtonsoft.Json;

namespace MelleVel.Settings.Elements.Pieces
{
    public class BusinessPiecesSetting
    {
        [JsonProperty("common")]
        public BusinessPiecesRaritySetting Common { get; set; }
        
        [JsonProperty("uncommon")]
        public BusinessPiecesRaritySetting Uncommon { get; set; }
        
        [JsonProperty("rare")]
        public BusinessPiecesRaritySetting Rare { get; set; }
        
        [JsonProperty("elite")]
        public BusinessPiecesRaritySetting Elite { get; set; }
        
        [JsonProperty("legendary")]
        public BusinessPiecesRaritySetting Legendary { get; set; }
        
        /// <summary>
        /// Maps each of the five tree types to the property of the same name. Any other value falls
        /// through the switch and yields null. A matched tier also yields null when its key was
        /// missing from the JSON, so callers must check the result.
        /// </summary>
        public BusinessPiecesRaritySetting GetByTreeType(BusinessTreeTypes mTree)
        {
            BusinessPiecesRaritySetting raritySetting = null;
            
            switch (mTree)
            {
                case BusinessTreeTypes.Common:
                    raritySetting = Common;
                    break;
                case BusinessTreeTypes.Uncommon:
                    raritySetting = Uncommon;
                    break;
                case BusinessTreeTypes.Rare:
                    raritySetting = Rare;
                    break;
                case BusinessTreeTypes.Elite:
                    raritySetting = Elite;
                    break;
                case BusinessTreeTypes.Legendary:
                    raritySetting = Legendary;
                    break;
            }
		
            return raritySetting;
        }
    }
}
