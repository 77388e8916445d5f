/*
 * Builds the Bootup scene hierarchy in code and hands it to Zenject. Build makes a root holding a
 * camera and a canvas. It attaches BootupScene and fills its fields with new UI objects, and it
 * wires each popup button's onClick to the matching scene or popup method. It also builds a
 * separate audio-manager object with its Fabric groups and music components. Every object comes
 * from Ui, which makes a RectTransform GameObject under a parent and returns the wanted component.
 * The installer is added last, once the scene's fields are set, and SceneContext.Run is given the
 * root and that installer.
 */
using MelleVel.Common;
using MelleVel.Scenes.Bootup;
using MelleVel.Scenes.Bootup.Installer;
using MelleVel.Scenes.Bootup.Popups;
using MelleVel.Scenes.Bootup.Tips;
using MelleVel.Sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using FabricManager = Fabric.FabricManager;
using GroupComponent = Fabric.GroupComponent;
using AudioComponent = Fabric.AudioComponent;
using RandomAudioClipComponent = Fabric.RandomAudioClipComponent;

namespace Host
{
    /// <summary>
    /// The Bootup scene: camera, canvas with the BootupScene (it adds its loaders itself), progress
    /// bar, texts, loading tips, and the force-update, admin-restore and internet popups with their
    /// buttons.
    /// </summary>
    public static class BootupSceneBuilder
    {
        public static void Build()
        {
            var root = new GameObject("Bootup");
            // The root is kept inactive while it is filled, so Unity calls no Awake or OnEnable on
            // the new components before the fields below are assigned.
            root.SetActive(false);
            var camera = Ui<Camera>("Main Camera", root.transform);
            // The tag lets Camera.main find this camera.
            camera.gameObject.tag = "MainCamera";
            var canvas = Ui<Canvas>("Canvas", root.transform).transform;
            canvas.gameObject.AddComponent<CanvasScaler>();

            var scene = Ui<BootupScene>("BootupScene", canvas);
            scene.RootElements = new[] { root };
            scene.ProgressBar = Ui<Image>("ProgressBar", canvas);
            scene.PlayerIDText = Ui<Text>("PlayerID", canvas);
            scene.BuildIDText = Ui<Text>("BuildID", canvas);
            scene.VersionText = new[] { Ui<TextMeshProUGUI>("Version", canvas) };

            var tips = Ui<TipsController>("Tips", canvas);
            // The tips container starts hidden, and both tip texts are children of it rather than
            // of the Tips object.
            tips.Container = Ui<OpacityContainer>("TipsContainer", tips.transform, false);
            tips.TipsTitleText = Ui<TextMeshProUGUI>("TipsTitle", tips.Container.transform);
            tips.TipText = Ui<TextMeshProUGUI>("Tip", tips.Container.transform);
            // These arrays are empty rather than null, so the container is given no renderers of
            // its own, and the tip texts are not listed in them.
            tips.Container.SpriteRenderers = new SpriteRenderer[0];
            tips.Container.ImageRenderers = new Image[0];
            tips.Container.UITextRenderers = new TextMeshProUGUI[0];

            // This popup and the two after it are created inactive; their children are made active
            // but stay hidden with them.
            scene.ForceUpdatePopupContainer = Ui<RectTransform>("ForceUpdatePopup", canvas, false).gameObject;
            scene.UpdateMessage = Ui<TextMeshProUGUI>("UpdateMessage", scene.ForceUpdatePopupContainer.transform);
            Ui<Button>("UpdateButton", scene.ForceUpdatePopupContainer.transform).onClick.AddListener(scene.GotoUpdateURL);

            var restore = scene.AdminRestoreProgressPopup = Ui<AdminRestoreProgressPopup>("AdminRestoreProgressPopup", canvas, false);
            restore.Title = Ui<TextMeshProUGUI>("Title", restore.transform);
            restore.Message = Ui<TextMeshProUGUI>("Message", restore.transform);
            Ui<Button>("LoadButton", restore.transform).onClick.AddListener(restore.LoadClicked);
            Ui<Button>("CancelButton", restore.transform).onClick.AddListener(restore.CancelClicked);

            var internet = scene.InternetConnectionPopup = Ui<InternetConnectionPopup>("InternetConnectionPopup", canvas, false);
            Ui<Button>("RetryButton", internet.transform).onClick.AddListener(internet.OnClicked);

            // The audio manager, woken by SoundManager once boot completes; it then stays across scenes.
            var audio = new GameObject("_AudioManager");
            audio.SetActive(false);
            audio.AddComponent<FabricManager>();
            foreach (var group in new[] { "SFX", "VO", "Music" }) Ui<GroupComponent>(group, audio.transform);
            var ambient = Ui<AmbientAudioComponent>("Ambient", audio.transform);
            ambient.gameObject.AddComponent<AudioComponent>();
            ambient.DefaultBackgroundClip = new AudioClip { name = "Background" };
            var turntable = Ui<TurntableAudioComponent>("Turntable", audio.transform);
            turntable.gameObject.AddComponent<RandomAudioClipComponent>();
            turntable.DefaultDjClip = new[] { new AudioClip { name = "Dj" } };

            // The installer is added only after BootupScene is fully wired, so it is handed a
            // scene whose fields are all set.
            var installer = root.AddComponent<BootupSceneInstaller>();
            installer.Scene = scene;
            SceneContext.Run(root, installer);
        }

        /// <summary>A UI object under parent carrying T.</summary>
        static T Ui<T>(string name, Transform parent, bool active = true) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.SetActive(active);
            // For a type the object already carries, such as RectTransform in the ForceUpdatePopup
            // call, the existing component is returned instead of a second one being added.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }
    }
}
