
/*
 * Business card whose currency is Seed; everything else is inherited from BaseBusinessCardSetting.
 */
namespace MelleVel.Settings.Elements.Cards.Business
{
    public class BusinessSeedCardSetting : BaseBusinessCardSetting
    {
        public BusinessSeedCardSetting()
        {
        }

        public override CurrencyTypes CurrencyType => CurrencyTypes.Seed;
    }
}
