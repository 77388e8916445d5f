/*
 * Holds the player's album ownership records, read from the "states" JSON key. ItemState creates
 * an empty list on first read, so lookups such as AlbumSetting.AlbumState get an empty list rather
 * than null when the key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Zenject;
using UnityEngine;
using MelleVel.ItemDecoration;
using MelleVel.Dependency;

namespace MelleVel.Album.States
{
    public class AlbumCollectionState
    {
        [JsonProperty("states")]
        protected List<AlbumState> mItemState { get; set; }

        [JsonIgnore]
        public List<AlbumState> ItemState
        {
            get
            {
                if (mItemState == null)
                    mItemState = new List<AlbumState>();

                return mItemState;
            }
        }

        [Inject, JsonIgnore, System.NonSerialized]
        protected ItemDecorationManager ItemDecorationManager;

        [Inject, JsonIgnore, System.NonSerialized]
        protected DependencyManager DependencyManager;
    }
}
