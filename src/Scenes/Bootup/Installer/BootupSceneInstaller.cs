/*
 * Binds the BootupScene instance referenced by this installer as a single binding in the scene
 * container. Loaders and popups that ask for BootupScene in their Construct methods then receive
 * this same object.
 */
using UnityEngine;
using UnityEngine.Events;
using Zenject;
using UnityEngine.UI;
using DG.Tweening;
using MelleVel.Extensions;
using TMPro;
using Newtonsoft.Json;
using MelleVel.Common.Base;
using MelleVel.Dependency;
using MelleVel.State;
using MelleVel.Scenes;
using MelleVel.Scenes.Bootup;
using MelleVel.Scenes.Attributes;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using MelleVel.Persisting;
using MelleVel.RemoteAssets;
using MelleVel.Scenes.Bootup.Loaders.Base;
using MelleVel.Scenes.Bootup.Popups;
using MelleVel.Server;

namespace MelleVel.Scenes.Bootup.Installer {
	public class BootupSceneInstaller : MonoInstaller {
		public BootupScene Scene;

		public override void InstallBindings() {
			this.Container.Bind<BootupScene>().FromInstance(Scene).AsSingle();
		}

	}
}
