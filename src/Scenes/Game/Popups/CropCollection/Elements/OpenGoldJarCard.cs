using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Scenes.Game.Popups.CropCollection.Elements;
using MelleVel.Settings.Elements;
using TMPro;
using UnityEngine;
using UniRx;

namespace MelleVel.Scenes.Game.Popups.CropCollection.Elements
{
    /// <summary>
    /// Handles the Open GolenJar Card, open jars card button, will only open jar if player has jar in his inventory, if the strain its on cooldown the upgrade will trigger after the popup is closed.
    /// </summary>
    public class OpenGoldJarCard : BaseJarCard
    {
        /// <summary>
        /// A card that opens a stored golden jar. It is only spawned while the location has at
        /// least one golden jar.
        /// </summary>
        public OpenGoldJarCard() { }

        /// <summary>
        /// Card Type 
        /// </summary>
        public override JarStoreItemType GetCardType { get { return JarStoreItemType.OpenGoldJar; } }

        /// <summary>
        /// Gets the Base Count - this will indicate how many Golden Jars the Player has
        /// </summary>
        protected override ReactiveProperty<int> DefaultCountCaption { get { return new ReactiveProperty<int>(CurrentLocationState.GoldJars.Value); } }

        /// <summary>
        /// Validate and Subscribe to Golden Jars Count Changed
        /// </summary>
        public override void OnEnable()
        {
            if (!Validate())
                return;
            base.OnEnable();
            // Subscribing pushes the current count, so the caption and button state are correct as
            // soon as the card appears.
            CurrentLocationState.GoldJars.TakeUntilDisable(gameObject).Subscribe(OnJarsCountChanged).AddTo(this);
        }

        /// <summary>
        /// Adjust button Interctibility and Caption after Count Changed
        /// </summary>
        /// <param name="Jars"></param>
        protected void OnJarsCountChanged(int Jars)
        {
            CountCaption.Value = Jars;
            // The button is disabled when no golden jars remain, even before the store respawns
            // its cards.
            ChangeButtonInteractible(Jars > 0);
        }

        /// <summary>
        /// On Clicked     
        /// </summary>
        public override void OnClicked()
        {
            // Clicks with zero jars are ignored, because the button state can lag behind the
            // count.
            if (CurrentLocationState.GoldJars.Value > 0)            
            {

                ShowToast();
                
                SoundManager.TriggerEvent("OnGoldenJarOpened");

                // The store popup is hidden first so the upgrade popup can play. The callback
                // shows the store again once that popup closes.
                CardController.CardHideCallBack();

                //Check if Strain  is in Cooldow, if not show the upgrade Ceremony
                GameScene.ControllerSettings.PopupManager.ShowStrainUpgradeIfAvailable(true, true, delegate (BasePopup popup)
                {
                    CardController.CardShowCallBack();
                });
            }
        }
    }
}
