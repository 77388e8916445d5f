/*
 * Sizes an orthographic camera from the screen aspect ratio and adjusts canvas scalers on screens
 * wider than 1.8:1. The size is checked every frame, also in the editor, but recomputed only when
 * the width, height or game-scene state changes. Awake publishes the component as the static
 * Instance, caps the frame rate at 60 and applies the canvas layout once. RefreshLayout reapplies
 * the layout to the active scene at the end of a frame. The StageManager comes through Zenject
 * injection and tells whether a GameScene is active.
 */
using System.Collections;
using MelleVel.Assets;
using MelleVel.Extensions;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Common
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class CameraResizer : MonoBehaviour
    {
        protected int    Width;
        protected int    Height;
        private bool     WasGame;
        public GameObject[] SceneElements;

        protected StageManager   StageManager;
        protected float          Magnitute16By9   = 3.6215f;
        protected float          MagnituteiPhoneX = 4.396f;
        public static CameraResizer Instance { get; private set; }

        /// <summary>
        /// This is purely an aspect test, true for any screen wider than 1.8:1 whatever the device.
        /// </summary>
        public static bool IsIPhoneX
        {
            get
            {
                var Ratio = (float) Screen.width / (float) Screen.height;
                return Ratio > 1.8f;
            }
        }

        /// <summary>
        /// Landscape screen sizes in points / 100, drawn by iPhoneXGuide in the editor.
        /// </summary>
        public static readonly Vector2 iPhoneXScreen    = new Vector2(8.12f, 3.75f);
        public static readonly Vector2 iPhoneXMaxScreen = new Vector2(8.96f, 4.14f);

        /// <summary>
        /// The Max has the same aspect ratio as the X, so it is told apart by its 2688 pixel width.
        /// </summary>
        public static bool IsIPhoneXMax => IsIPhoneX && Screen.width >= 2688;


        public void Awake()
        {
            var IsBase = true;
            UpdateCameraSize();
            if (IsBase == true)
            {
                Instance        = this;
                Application.targetFrameRate = 60;
                UpdateLayout();
            }
        }

        public void Update()
        {
            UpdateCameraSize();
        }

        protected void UpdateCameraSize()
        {
            var IsGame = false;
            if (StageManager != null && StageManager.ActiveScene != null && StageManager.ActiveScene is GameScene)
            {
                IsGame = true;
            }

            var Height = Screen.height;
            var Width  = Screen.width;
            // Recomputed only when the screen size or the game scene state changes.
            if (this.Width != Width || this.Height != Height || this.WasGame != IsGame)
            {
                // The cached fields start at zero, so the first call always computes a size.
                this.Width  = Width;
                this.Height = Height;
                this.WasGame = IsGame;

                float Ratio = (float) Screen.width / (float) Screen.height;
                if (Ratio > 1.8f && IsGame == true)
                {
                    // The orthographic size is a fixed length divided by the ratio, and (-m, 0, m)
                    // has length m·√2. Example on a 2000x1000 screen in the game scene: 4.396 ×
                    // 1.4142 ≈ 6.217, divided by 2 gives about 3.11.
                    GetComponent<Camera>().orthographicSize = (float) (new Vector3(-MagnituteiPhoneX, 0, MagnituteiPhoneX).magnitude / Ratio);
                }
                else
                {
                    // Example at 16:9: 3.6215 × 1.4142 ≈ 5.122, divided by 1.778 gives about 2.88.
                    GetComponent<Camera>().orthographicSize = (float) (new Vector3(-Magnitute16By9, 0, Magnitute16By9).magnitude / Ratio);
                }
            }
        }

        /// <summary>
        /// Both steps run only on wide screens; the second also needs StageManager to report an
        /// active scene.
        /// </summary>
        protected void UpdateLayout()
        {
            if (IsIPhoneX == true)
            {
                SetupCanvasScalers(SceneElements.GetComponentsInChildren<CanvasScaler>(true));
            }

            if (StageManager != null && StageManager.ActiveScene != null && IsIPhoneX == true)
            {
                var CanvasScalers = StageManager.ActiveScene.RootElements.GetComponentsInChildren<CanvasScaler>(true);
                SetupCanvasScalers(CanvasScalers);
            }
        }

        private void SetupCanvasScalers(CanvasScaler[] canvasScalers)
        {
            if (canvasScalers != null)
            {
                for (var i = 0; i < canvasScalers.Length; i++)
                {
                    // A value of 0.5 weighs width and height equally when the canvas scales.
                    canvasScalers[i].matchWidthOrHeight = 0.5f;
                }
            }
        }

        public void RefreshLayout()
        {
            StartCoroutine(RefreshLayoutAsync());
        }
        
        /// <summary>
        /// Runs after the end of the frame. If the scene is not loaded yet, it waits only one more
        /// frame and then reads its roots either way; the true argument includes inactive scalers.
        /// </summary>
        protected IEnumerator RefreshLayoutAsync()
        {
            yield return new WaitForEndOfFrame();

            if (IsIPhoneX == true)
            {
                var ActiveScene = SceneManager.GetActiveScene();
                if (ActiveScene.isLoaded == false)
                {
                    yield return true;
                }
                
                var RootElements = ActiveScene.GetRootGameObjects();
                SetupCanvasScalers(RootElements.GetComponentsInChildren<CanvasScaler>(true));
            }
            
        }

        [Inject]
        public void Construct(StageManager stageManager)
        {
            this.StageManager = stageManager;
        }
    }
}
