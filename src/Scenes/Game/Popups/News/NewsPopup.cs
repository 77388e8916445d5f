/*
 * Fills a popup list with one pooled UINewsItem per news entry. Construct receives the DI
 * container, which the lazily created pool needs, so injection has to happen before the first
 * access to PoolContainer.
 */
using System;
using System.Collections.Generic;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Localization;
using MelleVel.Scenes.Game.News;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace MelleVel.Scenes.Game.Popups.News
{
    public class NewsPopup : BasePopup
    {
        public RectTransform ListContainer;
        public UINewsItem Preset;

        protected ComponentPooler mPoolContainer;
        protected DiContainer DiContainer;

        public ComponentPooler PoolContainer
        {
            get
            {
                if (mPoolContainer == null)
                {
                    // Built on first access under ListContainer from the Preset template. Later
                    // calls reuse the same pool.
                    mPoolContainer = ComponentPooler.Create<UINewsItem>(DiContainer, ListContainer, Preset, 5);
                }
                return mPoolContainer;
            }
        }

        public void Setup(List<NewsItem> NewsCollection)
        {
            // The pooled creations happen inside the disposable Batch scope, which ends when the
            // loop finishes.
            using (PoolContainer.Batch())
            {
                foreach (var Item in NewsCollection)
                {
                    // Each loop iteration captures its own Item, so every callback sets up its row
                    // with the matching entry.
                    PoolContainer.CreateObject<UINewsItem>(UIItem =>
                    {
                        UIItem.Setup(Item);
                    });
                }
            }
        }

        [Inject]
        public void Construct(DiContainer diContainer)
        {
            DiContainer = diContainer;
        }
    }
}
