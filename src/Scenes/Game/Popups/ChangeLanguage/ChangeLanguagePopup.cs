/*
 * Builds a list of selectable languages by cloning a preset item under the preset's parent, once
 * per supported language key. On each enable it re-marks the active language. Items call back into
 * ChangeSelection, which highlights the chosen item and immediately makes it the active
 * localization language.
 */
using System.Collections.Generic;
using MelleVel.Base;
using MelleVel.Localization;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.ChangeLanguage
{
    public class ChangeLanguagePopup : BasePopup
    {
        public List<LanguageItem> LangugesItems = new List<LanguageItem>();

        public LanguageItem PresetItem;

        protected DiContainer DiContainer;
        /// <summary>
        /// Guards item creation so reopening the popup does not clone a second set of rows.
        /// </summary>
        protected bool InitializeComplete;

        [Inject]
        public void Construct(DiContainer diContainer)
        {
            this.DiContainer = diContainer;
        }

        public void OnEnable()
        {
            if (!InitializeComplete)
            {
                var LanguageKeys = LocalizationManager.SupportedLanguagesKeys;

                for (int i = 0; i < LanguageKeys.Count; i++)
                {
                    var Language = LanguageKeys[i];
                    // Cloned through the DI container so the copy gets its injected dependencies;
                    // the preset stays in place as the template.
                    var LanguageItem = DiContainer.InstantiatePrefabForComponent<LanguageItem>(
                        PresetItem, PresetItem.transform.parent);

                    LanguageItem.Setup(this, Language);
                    LangugesItems.Add(LanguageItem);
                }

                InitializeComplete = true;
            }

            // Runs on every enable so the highlight matches the current language even if it
            // changed while the popup was closed.
            ChangeSelection(LocalizationManager.ActiveLanguage);
        }

        public void ChangeSelection(UnityEngine.SystemLanguage pLanguage)
        {
            // Only the item whose language equals pLanguage is highlighted; every other item is
            // reset to the normal background.
            LangugesItems.ForEach((Item) => { Item.ChangeStatus(Item.Language == pLanguage); });
            LocalizationManager.ActiveLanguage = pLanguage;
        }
    }
}
