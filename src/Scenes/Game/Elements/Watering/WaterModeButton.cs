/*
 * A button that passes each click to the scene's watering-mode controller; the controller cycles
 * the mode and writes the mode caption into this button's Label. The controller is looked up
 * through the injected scene on each access.
 */
using DG.Tweening;
using MelleVel.Common;
using TMPro;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Elements.Watering
{
    public class WaterModeButton : MonoBehaviour
    {
        public TextMeshProUGUI Label;
        public RectTransform Container;
        protected GameScene GameScene;

        public WateringModeSlideComponent Controller { get { return GameScene.ControllerSettings.WateringModeSlideComponent; } }

        [Inject]
        public void Construct(GameScene gameScene)
        {
            GameScene = gameScene;
        }

        public void OnClicked()
        {
            Controller.OnWaterModeChanged();
        }
    }
}
