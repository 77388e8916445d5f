/*
 * Shows a random loading tip. The ServerCachableStaticContent base fetches and caches the tips
 * content using the cache, resource and URL keys below. Each delivered content goes through
 * ProcessContent, which sets the title and keeps tips meant for all platforms or the current one.
 * It then draws one by chance weight, shows it in the active language and fades the container in.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MelleVel.Localization;
using MelleVel.Server;
using MelleVel.Settings.Helper;
using MelleVel.Scenes.Game.News;
using Newtonsoft.Json;
using UnityEngine.Events;
using Zenject;
using MelleVel.GameTime;
using DG.Tweening;
using MelleVel.Common;
using MelleVel.Extensions;
using UnityEngine.UI;
using TMPro;

namespace MelleVel.Scenes.Bootup.Tips
{
    public class TipsController : ServerCachableStaticContent<TipsSettings>
    {
        public const string LIVE_URL = "https://content.example/tips2.json";
        public const string DEV_URL = "https://content.example/dev-tips2.json";
        public const string CACHE_KEY = "Tips";
        public const string RESOURCE_KEY = "Tips";
        public const string RESOURCE_MODIFIED_KEY = "TipsModified";
        protected override string CacheKey { get { return CACHE_KEY; } }
        protected override string ResourceKey { get { return RESOURCE_KEY; } }
        protected override string ResourceLastModifiedKey { get { return RESOURCE_MODIFIED_KEY; } }
        protected override string ContentUrl { get { return LIVE_URL; } }

        public TextMeshProUGUI TipsTitleText;
        public TextMeshProUGUI TipText;
        public OpacityContainer Container;

        [Inject] protected LocalizationManager LocalizationManager;
        
        public void OnEnable()
        {
            // Content is requested every time the object is enabled.
            DownloadContent(false);
        }

        /// <summary>
        /// Null content returns null without touching the UI.
        /// </summary>
        protected override TipsSettings ProcessContent(TipsSettings TipsContent) {

            if (TipsContent == null) {
                return null;
            }

            if (TipsTitleText != null) {
                TipsTitleText.SetLocalText(TipsContent.Title);
            }

            var TipChances = new ChanceStackRequest<TipsItemSetting>();
            // Each kept tip is added with its Chances value as the weight for
            // GetChanceItemByStack.
            TipChances.AddRange(
                TipsContent.Tips.Where(
                    x => {
                        return x.Platform == NewsPlatform.All || x.Platform == NewsPlatformInstance.CurrentPlatform;
                    }
                ).Select(
                    x => {
                        return new ChanceStackRequestItem<TipsItemSetting>() {
                            Chance = x.Chances,
                            Item = x
                        };
                    }
                )
            );

            var ChosenTip = TipChances.GetChanceItemByStack().Item;
            if (ChosenTip != null && TipText != null) {
                TipText.SetLocalText(
                    this.GetTranslatedText(ChosenTip)
                );
            }

            if (Container != null && Container.gameObject != null) {
                // Starting from zero opacity makes the 0.3 second fade to 1 visible each time
                // content is processed.
                Container.SetOpacity = 0;
                Container.SetActiveOptimized(true);
                Container.DOOpacity(1, 0.3f);
            }

            return TipsContent;
        }

        protected string GetTranslatedText(TipsItemSetting SelectedTip) {
            var Text = SelectedTip.Text;
            // Translations are looked up by the text form of the active language enum value.
            var lang = LocalizationManager.ActiveLanguage.ToString();
            // Falls back to the default text when no translation exists for that key or the
            // translation is empty.
            if(SelectedTip.Translation.ContainsKey(lang) && !string.IsNullOrEmpty(SelectedTip.Translation[lang]))
            {
                Text = SelectedTip.Translation[lang];
            }

            return Text;
        }
    }
    
}
