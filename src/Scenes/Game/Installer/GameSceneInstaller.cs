/*
 * Binds the GameScene set in the inspector as the single GameScene in this scene's Zenject
 * container, so components such as LevelUpToastManager receive it by injection.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Installer
{
    public class GameSceneInstaller : MonoInstaller
    {
        public GameScene Scene;

        /// <summary>
        /// Zenject Method that initizes bindings
        /// </summary>
        public override void InstallBindings()
        {
            Container.Bind<GameScene>().FromInstance(Scene).AsSingle();
        }
    }
}
