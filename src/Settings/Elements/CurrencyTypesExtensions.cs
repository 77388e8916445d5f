namespace MelleVel.Settings.Elements 
{
    public static class CurrencyTypesExtensions
    {
        /// <summary>
        /// Builds an icon name from the enum name, so Money gives "Icons-Currencies-Money".
        /// </summary>
        public static string GetIconName( this CurrencyTypes currencyType ) {
            return "Icons-Currencies-" + currencyType.ToString();
        }
    }
}
