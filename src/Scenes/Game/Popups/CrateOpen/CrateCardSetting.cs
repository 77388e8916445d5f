/*
 * Describes a crate card as a drop type and a numeric value, with display helpers for its title
 * and its value.
 */
namespace MelleVel.Scenes.Game.Popups.CrateOpen
{
    using MelleVel.Settings.Elements.Crates;
    using Currency = MelleVel.DataTypes.Currency;

    public class CrateCardSetting 
    {
        public CrateDropTypes DropType;
        public double Value;

        public string Title
        {
            get
            {
                // Maps each drop type to a fixed English plural label; any other type yields an
                // empty string.
                switch (DropType)
                {
                    case CrateDropTypes.Cash:
                        return "Cash";
                    case CrateDropTypes.Coin:
                        return "Coins";
                    case CrateDropTypes.Gem:
                        return "Gems";
                    case CrateDropTypes.Jar:
                        return "Jars";
                    default:
                        return string.Empty;
                }
            }
        }

        public string ValueFormatted
        {
            get
            {
                // Formats Value the same way CrateCard formats Coin and Cash drops.
                return Currency.Create(Value, 0).ToString(true);
            }
        }
    }
}
