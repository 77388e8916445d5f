/*
 * Extension methods that route text for TextMeshPro labels through a LocalizedText component
 * instead of writing to the label directly. GetLocalizedText reuses the label's component or adds
 * one on first use, so repeated calls never stack components. The overloads that take a string and
 * parameters wrap the key in LocalizedTextParameters and pass it to the parameter-object forms.
 * The array forms apply that same parameters object to every label.
 */
using System.Collections.Generic;
using TMPro;

namespace MelleVel.Localization
{
    /// <summary>
    /// Localized writes into TextMeshPro labels, through the label's LocalizedText (added when
    /// missing), so the text follows language changes.
    /// </summary>
    public static class LocalizedTextExtension
    {
        public static LocalizedText GetLocalizedText(this TMP_Text Label)
        {
            var Component = Label.GetComponent<LocalizedText>();
            return Component != null ? Component : Label.gameObject.AddComponent<LocalizedText>();
        }

        public static void SetLocalText(this TMP_Text Label, LocalizedTextParameters Text)
        {
            // A null label is skipped, so the array form also passes over null entries without
            // failing.
            if (Label != null)
            {
                Label.GetLocalizedText().SetText(Text);
            }
        }

        public static void SetLocalText(this TMP_Text Label, string Text, Dictionary<string, string> Parameters)
        {
            Label.SetLocalText(new LocalizedTextParameters(Text).SetParameters(Parameters));
        }

        public static void SetLocalText(this TMP_Text[] Labels, LocalizedTextParameters Text)
        {
            if (Labels != null)
            {
                foreach (var Label in Labels)
                {
                    Label.SetLocalText(Text);
                }
            }
        }

        public static void SetLocalText(this TMP_Text[] Labels, string Text, Dictionary<string, string> Parameters)
        {
            Labels.SetLocalText(new LocalizedTextParameters(Text).SetParameters(Parameters));
        }
    }
}
