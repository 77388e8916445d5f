using System;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Persisting;
using MelleVel.Settings.Elements;
using MelleVel.Utils;
using TMPro;
using UnityEngine;
using UniRx;

namespace MelleVel.Scenes.Game.Popups.CropCollection.Elements
{
    /// <summary>
    /// Handles the Open Jars Card, open jars card button, will only open jar if player has jar in his inventory, if the strain its on cooldown the upgrade will trigger after the popup is closed.
    /// </summary>
    public class OpenJarCard : BaseJarCard
    {
        /// <summary>
        /// A card that opens a stored regular jar. It is only spawned while the location has at
        /// least one jar.
        /// </summary>
        public OpenJarCard() { }

        /// <summary>
        /// Card Type 
        /// </summary>
        public override JarStoreItemType GetCardType { get { return JarStoreItemType.OpenJar; } }

        /// <summary>
        /// Gets the Base Count - this will indicate how many Jars the Player has
        /// </summary>
        protected override ReactiveProperty<int> DefaultCountCaption { get { return new ReactiveProperty<int>(CurrentLocationState.Jars.Value); } }

        /// <summary>
        /// Validate and Subscribe to Jars Count Changed
        /// </summary>
        public override void OnEnable()
        {
            if (!Validate())
                return;
            base.OnEnable();
            // Subscribing pushes the current jar count immediately and again on every change.
            CurrentLocationState.Jars.TakeUntilDisable(gameObject).Subscribe(OnJarsCountChanged).AddTo(this);
        }

        /// <summary>
        /// Adjust button Interctibility and Caption after Count Changed
        /// </summary>
        /// <param name="Jars"></param>
        protected void OnJarsCountChanged(int Jars)
        {
            CountCaption.Value = Jars;
            // The button is disabled when no jars remain.
            ChangeButtonInteractible(Jars > 0);
        }

        /// <summary>
        /// On Clicked     
        /// </summary>
        public override void OnClicked()
        {
            // Clicks with zero jars do nothing. The first flag passed below is false here and true
            // on the golden jar card.
            if (CurrentLocationState.Jars.Value > 0)
            {
                ShowToast();

                SoundManager.TriggerEvent("OnJarOpened");

                // The store is hidden during the upgrade popup and shown again in the callback
                // when that popup closes.
                CardController.CardHideCallBack();

                //Check if Strain  is in Cooldow, if not show the upgrade Ceremony
                GameScene.ControllerSettings.PopupManager.ShowStrainUpgradeIfAvailable(false, true, delegate (BasePopup popup) 
                {
                    CardController.CardShowCallBack();
                });
            }
        }
    }
}
