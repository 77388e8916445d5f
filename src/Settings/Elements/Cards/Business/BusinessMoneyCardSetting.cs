
/*
 * Business card whose currency is Money; everything else is inherited from
 * BaseBusinessCardSetting.
 */
namespace MelleVel.Settings.Elements.Cards.Business
{
    public class BusinessMoneyCardSetting : BaseBusinessCardSetting
    {
        public BusinessMoneyCardSetting()
        {
        }

        public override CurrencyTypes CurrencyType => CurrencyTypes.Money;
    }
}
