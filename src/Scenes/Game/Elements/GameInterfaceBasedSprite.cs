/*
 * Switches the sprite on this object's SpriteRenderer, or else its UI Image, to match the current
 * game interface. When GameplayMode is unassigned, it is filled from the sprite showing at the
 * first interface change. It then serves as the fallback for any mode whose sprite is left empty.
 */
using DG.Tweening;
using MelleVel.Extensions;
using MelleVel.Location;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Elements
{
    public class GameInterfaceBasedSprite : MonoBehaviour
    {
        public Sprite GameplayMode;
        public Sprite PlantingMode;
        public Sprite FriendsMode;
        public Sprite MenuMode;
        public Sprite HarvestingMode;
        public Sprite PlotUpgradesMode;

        /// <summary>
        /// Both properties call GetComponent on every access instead of caching the component.
        /// </summary>
        protected SpriteRenderer SpriteRenderer { get { return GetComponent<SpriteRenderer>(); } }
        protected Image Image { get { return GetComponent<Image>(); } }

        public void OnInterfaceChanged(GameInterfaceType InterfaceType)
        {
            // Objects with neither renderer type are ignored entirely.
            if (SpriteRenderer == null && Image == null)
                return;

            if (GameplayMode == null)
                GameplayMode = GetSprite();

            // Interface types without a case here leave the current sprite unchanged.
            switch (InterfaceType)
            {
                case GameInterfaceType.Gameplay: SetSprite(GameplayMode); break;
                case GameInterfaceType.Friends: SetSprite(FriendsMode); break;
                case GameInterfaceType.Harvesting: SetSprite(HarvestingMode); break;
                case GameInterfaceType.Menu: SetSprite(MenuMode); break;
                case GameInterfaceType.Planting: SetSprite(PlantingMode); break;
                case GameInterfaceType.PlotUpgrades: SetSprite(PlotUpgradesMode); break;
            }
        }

        protected Sprite GetSprite()
        {
            if (SpriteRenderer != null)
                return SpriteRenderer.sprite;
            if (Image != null)
                return Image.sprite;
            return null;
        }

        protected void SetSprite(Sprite sprite)
        {
            // A mode with no sprite assigned shows the gameplay sprite instead.
            if (sprite == null)
                sprite = GameplayMode;
            // A SpriteRenderer takes precedence when both components are present.
            if (SpriteRenderer != null)
                SpriteRenderer.sprite = sprite;
            else if (Image != null)
                Image.sprite = sprite;
        }
    }
}
