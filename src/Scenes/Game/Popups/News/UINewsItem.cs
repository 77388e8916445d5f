/*
 * Displays one news entry: localized title, body and button caption, elapsed time since posting,
 * and an optional banner image loaded asynchronously. Setup fills the texts. OnDisable clears
 * SetupCalled so that the next OnEnable runs Setup again with the stored Item, which refreshes the
 * elapsed time on reuse. GetTranslatedText starts from the entry's own texts and overrides each
 * one with a non-empty translation for the active language.
 */
using System;
using System.Collections.Generic;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game.News;
using MelleVel.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.News
{
    public class UINewsItem : MonoBehaviour
    {
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Content;
        public Button VisitButton;
        public TextMeshProUGUI VisitButtonText;
        public TextMeshProUGUI TimePosted;
        public Image Banner;

        public NewsItem Item;
        public string Hash;

        protected bool SetupCalled;
        protected LocalizationManager LocalizationManager;
        protected GameSettingsManager GameSettingsManager;
        protected GameScene GameScene;

        public void Setup(NewsItem item)
        {
            SetupCalled = true;
            // The translated texts are built from the argument before Item is replaced.
            var localizedText = GetTranslatedText(item);
            Item = item;
            Hash = Item.Hash;

            Title.SetLocalText(localizedText["title"]);
            Content.SetLocalText(localizedText["content"]);

            var bVisitButton = !string.IsNullOrEmpty(Item.URL);
            VisitButton.gameObject.SetActive(bVisitButton);
            if (bVisitButton)
            {
                // The buttonCaption key exists only when the entry has a caption, so this check
                // keeps the lookup below from missing.
                if (!string.IsNullOrEmpty(Item.ButtonCaption))
                {
                    VisitButtonText.SetLocalText(localizedText["buttonCaption"]);
                }
                else
                {
                    VisitButtonText.SetLocalText("Read More");
                }
            }
            
            // Measured against UTC now, so Item.DateTime is subtracted as a UTC time.
            TimeSpan HourSpan = DateTime.UtcNow - Item.DateTime;
            TimePosted.SetLocalText(HourSpan.ToReadableString(true) + " ago");
        }

        public void OnEnable()
        {
            if (!SetupCalled)
            {
                Setup(Item);
            }

            // Hide first 
            Banner.gameObject.SetActive(false);

            if (Item != null &&
                !string.IsNullOrEmpty(Item.ImageURL))
            {
                GameScene.ControllerSettings.NewsController.LoadBanner(Item.ImageURL,
                    sp =>
                    {
                        // The load may finish after this object has been destroyed. Unity's
                        // overloaded null check catches destroyed objects.
                        if (Banner != null &&
                            sp != null &&
                            Banner.gameObject != null)
                        {
                            Banner.sprite = sp;
                            Banner.gameObject.SetActive(true);
                        }
                    });
            }
        }

        public void OnDisable()
        {
            SetupCalled = false;
        }

        /// <summary>
        /// Keys are title, content and, only when the entry has one, buttonCaption. The language
        /// key is the enum name of the active language.
        /// </summary>
        protected Dictionary<String, String> GetTranslatedText(NewsItem SelectedNews)
        {
            var returnDictionary = new Dictionary<string, string>();
            var currentLanguage = LocalizationManager.ActiveLanguage.ToString();

            if (!string.IsNullOrEmpty(SelectedNews.ButtonCaption))
            {
                returnDictionary.Add("buttonCaption", SelectedNews.ButtonCaption);
            }
            
            returnDictionary.Add("title", SelectedNews.Title);
            returnDictionary.Add("content", SelectedNews.Content);

            // Translate text
            if (SelectedNews.Translation.ContainsKey(currentLanguage))
            {
                var translation = SelectedNews.Translation[currentLanguage];

                // A translated caption is used only if the base entry had a caption. A translation
                // cannot add a button caption on its own.
                if (!string.IsNullOrEmpty(translation.ButtonCaption) &&
                    returnDictionary.ContainsKey("buttonCaption"))
                {
                    returnDictionary["buttonCaption"] = translation.ButtonCaption;
                }
                // An empty translated field falls back to the base text. For example, a
                // translation with only Content set still shows the base title.
                if (!string.IsNullOrEmpty(translation.Title))
                {
                    returnDictionary["title"] = translation.Title;
                }
                if (!string.IsNullOrEmpty(translation.Content))
                {
                    returnDictionary["content"] = translation.Content;
                }
            }

            return returnDictionary;
        }

        public void VisitClicked()
        {
            if (!string.IsNullOrEmpty(Item.URL))
            {
                GameSettingsManager.OpenURL(Item.URL);
            }
        }

        [Inject]
        public void Construct(GameScene gameScene, LocalizationManager localizationManager, GameSettingsManager gameSettingsManager)
        {
            GameScene = gameScene;
            LocalizationManager = localizationManager;
            GameSettingsManager = gameSettingsManager;
        }
    }
}
