
/*
 * Business card priced in Metacurrency; icon, description and Business card type come from
 * BaseBusinessCardSetting.
 */
namespace MelleVel.Settings.Elements.Cards.Business
{
    public class BusinessGoldBarCardSetting : BaseBusinessCardSetting
    {
        public BusinessGoldBarCardSetting()
        {
        }

        public override CurrencyTypes CurrencyType => CurrencyTypes.Metacurrency;
    }
}
