/*
 * When the popup is hidden, adds a dropped jar to player state and plays a jar drop animation from
 * the jar image's position before the base hide runs. GameScene and PlayerStateManager come from
 * Zenject through Construct.
 */
using UnityEngine;
using TMPro;
using Zenject;
using UnityEngine.UI;

using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Monetization;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.State;

namespace MelleVel.Scenes.Game.Popups.AdviewJar
{
    public class AdviewJarPopup : BasePopup
    {
        public RectTransform JarImage;

        private PlayerStateManager PlayerStateManager;
		private GameScene GameScene;

        protected override void DOHide()
        {
            // The jar is granted on each call to DOHide.
            PlayerStateManager.DropJar();
            GameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(new DooperParameters()
            {
				StartPosition = JarImage.transform.position
					});
            
            base.DOHide();
        }

        

		[Inject]
		public void Construct(GameScene gameScene, PlayerStateManager playerStateManager)
		{
			GameScene = gameScene;
			PlayerStateManager = playerStateManager;
		}
    }
}
