/*
 * Shows a screenshot thumbnail and offers to share it. On share, the sprite's texture is encoded
 * as JPG and written to screenshot.jpg under persistentDataPath, replacing any earlier file. The
 * localized message text is resolved, and the file and text are handed to NativeShare. Analytics
 * is then notified.
 */
using System.IO;
using MelleVel.Base;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Settings;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.ScreenshotShare
{
    public class ScreenshotSharePopup : MelleVel.Base.BasePopup
    {
        #region Fields

        protected string ShareFileName = null;
        protected Texture2D ScreenCaptured = null;
        public Image PhotoImage;
        protected GameScene GameScene;
        protected GameSettingsManager GameSettingsManager;
        protected AnalyticsManager AnalyticsManager;

        #endregion Fields

        #region Constants

        public string mShareText => "[#Popups.Share.Message.Text]";

        #endregion Constants

        #region Methods

        /// <summary>
        /// preserveAspect keeps the thumbnail from being stretched to the Image's rectangle.
        /// </summary>
        public void Show(Sprite thumbnail, bool forceShow)
        {
            this.PhotoImage.sprite = thumbnail;
            this.PhotoImage.preserveAspect = true;

            this.Show(forceShow);
        }

        public void NoThanksClicked()
        {
            this.ManualHide();
        }

        public void ShareClicked()
        {
            // Hidden before the share attempt, so the popup closes even if sharing fails.
            this.ManualHide();

            // Any exception in this block is swallowed: a failed encode, write or share ends
            // silently and OnScreenShared is not called.
            try
            {
                var oTitleText = string.Empty;
                var oSubjectText = string.Empty;

                var oFilePath = Application.persistentDataPath + "/screenshot.jpg";
                // EncodeToJPG works on the sprite's whole texture and needs it readable; a failure
                // lands in the catch below.
                var oData = this.PhotoImage.sprite.texture.EncodeToJPG();

                this.ShareFileName = oFilePath;

                File.WriteAllBytes(oFilePath, oData);

                var oMessageText = LocalizationManager.Resolve(this.mShareText);

                // A resolved message whose first character is '!' is sent as empty text.
                if (oMessageText.IndexOf("!") == 0)
                {
                    oMessageText = string.Empty;
                }

                NativeShare oShare = new NativeShare();

                oShare.SetSubject(oSubjectText);
                oShare.AddFile(this.ShareFileName);
                oShare.SetText(oMessageText);
                oShare.SetTitle(oTitleText);
                oShare.Share();

                this.AnalyticsManager.OnScreenShared();
            }
            catch
            {
            }
        }

        #endregion Methods

        #region Zenject

        [Inject]
        public void Construct(GameScene gameScene, GameSettingsManager gameSettingsManager, AnalyticsManager analyticsManager)
        {
            this.GameScene = gameScene;
            this.GameSettingsManager = gameSettingsManager;
            this.AnalyticsManager = analyticsManager;
        }

        #endregion Zenject
    }
}
