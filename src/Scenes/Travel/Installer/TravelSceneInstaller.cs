/*
 * Zenject installer that binds the TravelScene assigned in the inspector as one shared instance.
 */
using Zenject;

namespace MelleVel.Scenes.Travel.Installer
{
    public class TravelSceneInstaller : MonoInstaller
    {
        public TravelScene Scene;

        public override void InstallBindings()
        {
            Container.Bind<TravelScene>().FromInstance(Scene).AsSingle();
        }
    }
}
