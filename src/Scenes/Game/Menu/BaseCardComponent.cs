/*
 * Stores the card setting handed to Setup and exposes the effective setting. An
 * IAPOverrideGemCardSetting is unwrapped to the setting it carries.
 */
using MelleVel.Extensions;
using MelleVel.Settings.Elements.Cards.Base;
using MelleVel.Settings.Elements.Cards.IAP;
using UnityEngine;

namespace MelleVel.Scenes.Game.Menu
{
    public class BaseCardComponent<TCardSetting> : MonoBehaviour where TCardSetting : BaseCardSetting
    {
        public TCardSetting BaseCardSetting
        {
            get;
            private set;
        }

        public TCardSetting CardSetting
        {
            get
            {
                // If the wrapped setting is not a TCardSetting, the cast yields null.
                if (BaseCardSetting is IAPOverrideGemCardSetting) return (BaseCardSetting as IAPOverrideGemCardSetting).CardSetting as TCardSetting;
                return BaseCardSetting;
            }
        }

        public virtual void Setup(TCardSetting pCardSetting)
        {
            BaseCardSetting = pCardSetting;
        }
    }
}
