using MelleVel.Crypto;
using Newtonsoft.Json;

namespace MelleVel.Scenes.Game.News
{
    public class NewsItemTranslation
    {
        [JsonProperty("title")]
        public            string       Title { get; set; }
        [JsonProperty("buttonCaption")]
        public            string       ButtonCaption { get; set; }
        [JsonProperty("content")]
        public            string       Content { get; set; }
    }
    
    /// <summary>
    /// One feed entry. Timestamp is in Unix seconds, for example 86400 gives 1970-01-02 00:00 UTC.
    /// </summary>
    public class NewsItem : NewsItemTranslation
    {
        [JsonProperty("timestamp")]
        public            int          Timestamp { get; set; }
        [JsonIgnore]
        protected         System.DateTime? _DateTime = default(System.DateTime?);
        [JsonIgnore]
        public            System.DateTime  DateTime {
            get
            {
                if (!_DateTime.HasValue)
                {
                    // Converted once and cached; the cached value stays the same if Timestamp
                    // changes afterwards.
                    _DateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(Timestamp);
                }

                return _DateTime.Value;
            }
        }

        [JsonPropertyAttribute("url")]
        public            string       URL { get; set; }
        [JsonPropertyAttribute("image")]
        public            string       ImageURL { get; set; }

        [JsonPropertyAttribute("platform")]
        public            NewsPlatform    Platform { get; set; }
        
        /// <summary>
        /// Set only by deserialization; the getter below returns an empty dictionary when the feed
        /// has none.
        /// </summary>
        [JsonPropertyAttribute("translation")]
        protected         System.Collections.Generic.Dictionary<string, NewsItemTranslation> mTranslation = null;
        
        [JsonIgnore]
        public            System.Collections.Generic.Dictionary<string, NewsItemTranslation> Translation {
            get
            {
                if (mTranslation == null)
                {
                    mTranslation = new System.Collections.Generic.Dictionary<string, NewsItemTranslation>();
                }
                return mTranslation;
            }
        }
        
		[JsonIgnore]
        protected         string                                                           _Hash = default(string);
        [JsonIgnore]
        public            string                                                           Hash { 
            get
            {
                // Built from the timestamp, title, URL, image and content, then MD5-hashed once;
                // later edits to those fields do not change it.
                if (string.IsNullOrEmpty(_Hash))
                {
                    _Hash = this.Timestamp.ToString()+
                        this.Title+
                        this.URL+
                        this.ImageURL+
                        this.Content;

                    _Hash = HashCalculator.MD5(_Hash);
                }

                return _Hash;
            }
        }
            

        
    }
}
