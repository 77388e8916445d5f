/*
 * Zenject installer that binds the PrestigeScene assigned in the inspector as one shared instance.
 */
using Zenject;

namespace MelleVel.Scenes.Prestige.Installer
{
    public class PrestigeSceneInstaller : MonoInstaller
    {
        public PrestigeScene Scene;

        public override void InstallBindings()
        {
            Container.Bind<PrestigeScene>().FromInstance(Scene).AsSingle();
        }
    }
}
