using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MelleVel.Persisting.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace MelleVel.Localization
{
    /// <summary>
    /// Holds one text table per language and resolves "[#Key]" references for the active language.
    /// The tables come from LoadLanguages (the "Languages" object of the config) or, until that
    /// runs, from the built-in text asset "Languages": { "English": { "Key": "Text", ... }, ... },
    /// where nested objects give dotted keys ({"Cards": {"Profit": ..}} is "Cards.Profit").
    /// </summary>
    public class LocalizationManager : BasePersistingSubManager
    {
        /// <summary>
        /// Resolvable is true when the text is a single "[#Key]" whose key has an entry.
        /// </summary>
        public struct LocalizeStringStatus
        {
            public bool Resolvable;
        }

        #region Static SingletonManager
        public static LocalizationManager Instance { get; private set; }
        #endregion

        protected const string LanguagePrefsKey = "Language";
        protected const UnityEngine.SystemLanguage FallbackLanguage = UnityEngine.SystemLanguage.English;
        protected static readonly Regex KeyPattern = new Regex(@"\[#([^\[\]]+)\]");

        protected Dictionary<UnityEngine.SystemLanguage, Dictionary<string, string>> mLanguages;
        protected List<UnityEngine.SystemLanguage> mSupportedLanguagesKeys = new List<UnityEngine.SystemLanguage>();
        protected UnityEngine.SystemLanguage? mActiveLanguage;
        protected HashSet<string> mReportedKeys = new HashSet<string>();

        /// <summary>
        /// Raised when the active language or the tables change, so shown texts resolve again.
        /// </summary>
        public event Action LanguageChanged;

        public void Awake()
        {
            Instance = this;
        }

        #region Languages
        public UnityEngine.SystemLanguage SystemLanguage
        {
            get { return Application.systemLanguage; }
        }

        /// <summary>
        /// The languages that have a table, in the order the data lists them.
        /// </summary>
        public List<UnityEngine.SystemLanguage> SupportedLanguagesKeys
        {
            get
            {
                this.EnsureLoaded();
                return this.mSupportedLanguagesKeys;
            }
        }

        /// <summary>
        /// The player's choice (kept in PlayerPrefs), else the phone's language, else English, else
        /// the first supported one. Setting it re-resolves every shown LocalizedText.
        /// </summary>
        public UnityEngine.SystemLanguage ActiveLanguage
        {
            get
            {
                if (this.mActiveLanguage == null)
                {
                    this.mActiveLanguage = this.PickLanguage();
                }
                return this.mActiveLanguage.Value;
            }
            set
            {
                if (this.mActiveLanguage == value)
                {
                    return;
                }
                this.mActiveLanguage = value;
                PlayerPrefs.SetString(LanguagePrefsKey, value.ToString());
                PlayerPrefs.Save();
                this.LanguageChanged?.Invoke();
            }
        }

        protected UnityEngine.SystemLanguage PickLanguage()
        {
            var Supported = this.SupportedLanguagesKeys;
            var Candidates = new List<UnityEngine.SystemLanguage>();
            if (Enum.TryParse(PlayerPrefs.GetString(LanguagePrefsKey, string.Empty), out UnityEngine.SystemLanguage Saved))
            {
                Candidates.Add(Saved);
            }
            Candidates.Add(this.SystemLanguage);
            Candidates.Add(FallbackLanguage);
            foreach (var Language in Candidates)
            {
                if (Supported.Contains(Language))
                {
                    return Language;
                }
            }
            return Supported.Count > 0 ? Supported[0] : Candidates[0];
        }

        /// <summary>
        /// Replaces the tables with the languages in the object; entries whose name is not a
        /// SystemLanguage are skipped, and an object without any language keeps the old tables.
        /// </summary>
        public void LoadLanguages(JObject Languages)
        {
            if (Languages == null)
            {
                return;
            }
            var Tables = new Dictionary<UnityEngine.SystemLanguage, Dictionary<string, string>>();
            var Keys = new List<UnityEngine.SystemLanguage>();
            foreach (var Property in Languages.Properties())
            {
                if (Property.Value is JObject Table && Enum.TryParse(Property.Name, true, out UnityEngine.SystemLanguage Language))
                {
                    Tables[Language] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    Flatten(string.Empty, Table, Tables[Language]);
                    if (!Keys.Contains(Language))
                    {
                        Keys.Add(Language);
                    }
                }
                else
                {
                    Debug.LogWarning("Localization: skipped languages entry " + Property.Name);
                }
            }
            if (Keys.Count == 0)
            {
                this.mLanguages = this.mLanguages ?? Tables;
                return;
            }
            this.mLanguages = Tables;
            this.mSupportedLanguagesKeys = Keys;
            this.mReportedKeys.Clear();
            if (this.mActiveLanguage != null && !Keys.Contains(this.mActiveLanguage.Value))
            {
                this.mActiveLanguage = null;
            }
            this.LanguageChanged?.Invoke();
        }

        protected static void Flatten(string Prefix, JObject Node, Dictionary<string, string> Table)
        {
            foreach (var Property in Node.Properties())
            {
                if (Property.Value is JObject Child)
                {
                    Flatten(Prefix + Property.Name + ".", Child, Table);
                }
                else if (Property.Value.Type != JTokenType.Null)
                {
                    Table[Prefix + Property.Name] = Property.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Until the config hands its languages over, the built-in text asset is used.
        /// </summary>
        protected void EnsureLoaded()
        {
            if (this.mLanguages != null)
            {
                return;
            }
            this.mLanguages = new Dictionary<UnityEngine.SystemLanguage, Dictionary<string, string>>();
            var Asset = Resources.Load<TextAsset>("Languages");
            if (Asset != null && !string.IsNullOrEmpty(Asset.text))
            {
                try
                {
                    this.LoadLanguages(JObject.Parse(Asset.text));
                }
                catch (JsonException Exception)
                {
                    Debug.LogWarning("Localization: the Languages asset is not valid JSON: " + Exception.Message);
                }
            }
        }
        #endregion

        #region Resolve
        /// <summary>
        /// The entry of the active language, else of English, else null.
        /// </summary>
        protected string Lookup(string Key)
        {
            this.EnsureLoaded();
            if (this.mLanguages.TryGetValue(this.ActiveLanguage, out var Table) && Table.TryGetValue(Key, out var Value))
            {
                return Value;
            }
            if (this.mLanguages.TryGetValue(FallbackLanguage, out Table) && Table.TryGetValue(Key, out Value))
            {
                return Value;
            }
            return null;
        }

        /// <summary>
        /// Replaces every "[#Key]" in the text with its entry (entries may hold keys themselves);
        /// a key without an entry shows as the key after a "!", e.g. "[#Cards.Profit]" gives
        /// "!Cards.Profit", the mark by which the toasts, notifications and shares drop such texts.
        /// Then each "{name}" placeholder takes its parameter, itself resolved. Null stays null.
        /// </summary>
        public string Resolve(LocalizedTextParameters Parameters)
        {
            if (Parameters == null || Parameters.Text == null)
            {
                return null;
            }
            string Result = this.ResolveKeys(Parameters.Text, 0);
            foreach (var Pair in Parameters.Parameters)
            {
                Result = Result.Replace("{" + Pair.Key + "}", this.ResolveKeys(Pair.Value ?? string.Empty, 0));
            }
            return Result;
        }

        public string Resolve(string Text, Dictionary<string, string> Parameters)
        {
            return this.Resolve(new LocalizedTextParameters(Text).SetParameters(Parameters));
        }

        protected string ResolveKeys(string Text, int Depth)
        {
            if (Text.IndexOf("[#", StringComparison.Ordinal) < 0)
            {
                return Text;
            }
            return KeyPattern.Replace(Text, Match =>
            {
                string Key = Match.Groups[1].Value.Trim();
                string Value = this.Lookup(Key);
                if (Value == null)
                {
                    if (this.mReportedKeys.Add(Key))
                    {
                        Debug.LogWarning("Localization: no " + this.ActiveLanguage + " text for " + Key);
                    }
                    return "!" + Key;
                }
                return Depth < 4 ? this.ResolveKeys(Value, Depth + 1) : Value;
            });
        }

        public LocalizeStringStatus Resolvable(string Text)
        {
            var Match = Text == null ? null : KeyPattern.Match(Text);
            return new LocalizeStringStatus
            {
                Resolvable = Match != null && Match.Success && Match.Length == Text.Length && this.Lookup(Match.Groups[1].Value.Trim()) != null,
            };
        }
        #endregion
    }
}
