using System.Collections.Generic;

namespace MelleVel.Localization
{
    /// <summary>
    /// A text to show: it may hold "[#Key]" references to the language tables and "{name}"
    /// placeholders, which are filled from Parameters when LocalizationManager resolves it.
    /// </summary>
    public class LocalizedTextParameters
    {
        public string Text { get; private set; } = string.Empty;

        public Dictionary<string, string> Parameters { get; private set; } = new Dictionary<string, string>();

        public LocalizedTextParameters()
        {
        }

        public LocalizedTextParameters(string Text)
        {
            this.Text = Text;
        }

        public static implicit operator LocalizedTextParameters(string Text)
        {
            return new LocalizedTextParameters(Text);
        }

        public LocalizedTextParameters SetText(string Text)
        {
            this.Text = Text;
            return this;
        }

        public LocalizedTextParameters SetParameter(string Key, string Value)
        {
            this.Parameters[Key] = Value;
            return this;
        }

        /// <summary>
        /// Adds the values to the ones already set; a key given again takes the new value.
        /// </summary>
        public LocalizedTextParameters SetParameters(Dictionary<string, string> Values)
        {
            if (Values != null)
            {
                foreach (var Pair in Values)
                {
                    this.Parameters[Pair.Key] = Pair.Value;
                }
            }
            return this;
        }
    }
}
