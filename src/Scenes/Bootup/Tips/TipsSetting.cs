/*
 * JSON models for the tips content. The content holds a title and an array of tips, and each tip
 * has a chance weight, default text, per-language translations and a target platform.
 */
using System.Collections.Generic;
using MelleVel.Localization;
using MelleVel.Scenes.Game.News;
using Newtonsoft.Json;

namespace MelleVel.Scenes.Bootup.Tips
{
    public class TipsItemSetting
    {
        [JsonProperty("chances")]
        public int Chances { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        /// <summary>
        /// Newtonsoft fills this protected field because of the attribute. The public getter below
        /// turns a missing translation map into an empty one, so callers never see null.
        /// </summary>
        [JsonProperty("translation")]
        protected Dictionary<string,string> mTranslation;
        [JsonIgnore]
        public Dictionary<string, string> Translation
        {
            get {
                if (this.mTranslation == null)
                {
                    this.mTranslation = new Dictionary<string, string>();
                }
                return this.mTranslation;
            }
        }

        [JsonProperty("platform")]
        public NewsPlatform Platform { get; set; }
     }

    public class TipsSettings
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Same pattern: a missing tips array reads as an empty array, so the filtering in
        /// TipsController needs no null check.
        /// </summary>
        [JsonProperty("tips")]
        protected TipsItemSetting[] mTips { get; set; }
        [JsonIgnore]
        public TipsItemSetting[] Tips
        {
            get
            {
                if (this.mTips == null)
                {
                    this.mTips = new TipsItemSetting[0];
                }
                return this.mTips;
            }
        }
    }
}
