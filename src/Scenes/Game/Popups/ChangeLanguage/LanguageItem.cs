/*
 * One row of the language list: it stores its language and owning popup, shows the localized
 * language name, forwards clicks to the popup, and swaps between two background objects to show
 * selection.
 */
using MelleVel.Extensions;
using MelleVel.Localization;
using TMPro;
using UnityEngine;

namespace MelleVel.Scenes.Game.Popups.ChangeLanguage
{
    public class LanguageItem : MonoBehaviour
    {
        public GameObject ImageBackground;
        public GameObject ImageBackgroundActive;

        public TextMeshProUGUI TextName;

        public SystemLanguage Language { get; private set; }

        protected ChangeLanguagePopup ParentPopup;

        public void Setup(ChangeLanguagePopup pParentPopup, SystemLanguage pLanguage)
        {
            ParentPopup = pParentPopup;
            Language = pLanguage;

            // The key is built from the enum name, so for example English gives
            // [#Popups.ChangeLanguage.English].
            TextName.SetLocalText("[#Popups.ChangeLanguage." + Language.ToString() + "]");

            this.gameObject.SetActive(true);
        }

        public void OnClicked()
        {
            ParentPopup.ChangeSelection(Language);
        }

        public void ChangeStatus(bool v)
        {
            // When v is true the active background is shown and the normal one hidden; when false
            // it is the reverse.
            ImageBackground.SetActiveOptimized(!v);
            ImageBackgroundActive.SetActiveOptimized(v);
        }
    }
}
