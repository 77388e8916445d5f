/// <summary>
/// Which of the visited location's skin sprites a SkinnedGameSprite shows.
/// </summary>
public enum SkinnedGameSpriteType
{
    CashIcon,
    CoinIcon,
    PlotGameplay,
    PlotPlanting,
    CoinHudIcon,
    CashHudIcon,
    CoinHiResIcon,
    CashHiResIcon,
    CoinStackBanner,
    ByName,
    CoinIconInWatering,
    GoldJarIcon,
    GoldJarIconSmall,
    LEDBannerOff,
    LEDBannerOn
}
