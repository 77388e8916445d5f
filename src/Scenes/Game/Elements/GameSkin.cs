/*
 * Describes one visual and audio skin for the game: the background prefab, drones, plot and
 * currency sprites, and music clips. AllDrones lazily merges the main drone prefab with the extra
 * drones into one list without nulls or duplicates.
 */
using MelleVel.Scenes.Game.Elements.Doopers;
using Mellevel.Assets;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace MelleVel.Scenes.Game.Elements
{
    public class GameSkin : AssetContainer
    {
        public string Id;
        public GameBackground Background;
        public Drone DronePrefab;
        public List<Drone> Drones;
        public Sprite Plot;
        public Sprite WaterPlot;
        public Sprite CoinIcon;
        public Sprite CoinHudIcon;
        public Sprite CoinHiResIcon;
        public Sprite CashIcon;
        public Sprite CashHudIcon;
        public Sprite CashHiResIcon;
        public Sprite CoinStackBanner;
        public AudioClip[] MultipleBackgroundMusic;
        public AudioClip[] DjMusic;
        public AudioClip[] DjTapSound;
        public AudioClip BackgroundMusic;
        public Sprite DestinationTravelIcon;
        public Sprite LEDBannerOn;
        public Sprite LEDBannerOff;
        public Sprite CoinIconInWatering;
        public Sprite GoldJarIcon;
        public Sprite GoldJarIconSmall;
        public TMP_SpriteAsset CurrencyIconsSpriteAsset;

        /// <summary>
        /// Excluded from both Unity and Json serialization, so the merged list is always rebuilt at
        /// runtime and never stored.
        /// </summary>
        [NonSerialized, Newtonsoft.Json.JsonIgnore]
        private List<Drone> mAllDrones;
        public List<Drone> AllDrones
        {
            get
            {
                // The list is built once and cached, so later changes to DronePrefab or Drones are
                // not reflected in it.
                if (mAllDrones == null)
                {
                    mAllDrones = new List<Drone>();
                    mAllDrones.Add(DronePrefab);
                    if (Drones != null)
                    {
                        Drones
                            .ForEach(Item =>
                            {
                                mAllDrones.Add(Item);
                            });
                    }

                    // Duplicates are found by DroneIDTransformed, and the first one met is kept.
                    // GroupBy keeps the order in which keys first appear, so DronePrefab comes
                    // first and wins over an extra drone with the same ID. For example, [A1, B2,
                    // C1] becomes [A1, B2].
                    mAllDrones = mAllDrones
                        .Where(x => x != null)
                        .GroupBy(x => x.DroneIDTransformed)
                        .Select(x => x.FirstOrDefault())
                        .ToList();
                }
                return mAllDrones;
            }
        }
    }
}
