using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MelleVel.Localization
{
    /// <summary>
    /// Keeps the TextMeshPro label on its object localized: it writes the resolved text of its
    /// parameters, and writes it again on Refresh, on enable and when the language changes. Until
    /// SetText is called it localizes the label's own (authored) text, through GetDefaultText; text
    /// written straight into the label replaces the stored text and keeps the parameters.
    /// </summary>
    public class LocalizedText : MonoBehaviour
    {
        protected TMP_Text mLabel;
        protected LocalizedTextParameters mParameters;
        protected string mDefaultText;
        protected string mWrittenText;
        protected LocalizationManager mSubscribedManager;

        protected LocalizationManager LocalizationManager
        {
            get { return LocalizationManager.Instance; }
        }

        public TMP_Text Label
        {
            get
            {
                if (this.mLabel == null)
                {
                    this.mLabel = this.GetComponent<TMP_Text>();
                }
                return this.mLabel;
            }
        }

        /// <summary>
        /// The parameters now shown, or those of the label's authored text.
        /// </summary>
        public LocalizedTextParameters Parameters
        {
            get
            {
                if (this.mParameters == null)
                {
                    this.CaptureDefaultText();
                    this.mParameters = this.GetDefaultText(new LocalizedTextParameters(this.mDefaultText));
                }
                else if (this.mWrittenText != null && this.Label != null && this.Label.text != this.mWrittenText)
                {
                    this.mParameters = new LocalizedTextParameters(this.Label.text).SetParameters(this.mParameters.Parameters);
                }
                return this.mParameters;
            }
        }

        public void OnEnable()
        {
            this.mSubscribedManager = this.LocalizationManager;
            if (this.mSubscribedManager != null)
            {
                this.mSubscribedManager.LanguageChanged += this.Refresh;
            }
            this.Refresh();
        }

        public void OnDisable()
        {
            if (this.mSubscribedManager != null)
            {
                this.mSubscribedManager.LanguageChanged -= this.Refresh;
                this.mSubscribedManager = null;
            }
        }

        /// <summary>
        /// Shows these parameters; the object is kept, so a later change to it shows on Refresh.
        /// Null goes back to the label's authored text.
        /// </summary>
        public void SetText(LocalizedTextParameters Text)
        {
            this.CaptureDefaultText();
            this.mParameters = Text ?? this.GetDefaultText(new LocalizedTextParameters(this.mDefaultText));
            this.mWrittenText = null;
            this.Refresh();
        }

        public void SetParameter(string Key, string Value)
        {
            this.Parameters.SetParameter(Key, Value);
            this.Refresh();
        }

        public void SetParameters(Dictionary<string, string> Values)
        {
            this.Parameters.SetParameters(Values);
            this.Refresh();
        }

        public void Refresh()
        {
            if (this.Label == null)
            {
                return;
            }
            var Text = this.Parameters;
            var Manager = this.LocalizationManager;
            this.mWrittenText = (Manager != null ? Manager.Resolve(Text) : Text.Text) ?? string.Empty;
            this.Label.text = this.mWrittenText;
        }

        /// <summary>
        /// Lets a subclass rewrite the authored text before it is first shown.
        /// </summary>
        protected virtual LocalizedTextParameters GetDefaultText(LocalizedTextParameters Parameter)
        {
            return Parameter;
        }

        protected void CaptureDefaultText()
        {
            if (this.mDefaultText == null && this.mParameters == null)
            {
                this.mDefaultText = this.Label != null ? this.Label.text ?? string.Empty : string.Empty;
            }
        }
    }
}
