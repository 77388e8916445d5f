/*
 * Scene loader that reads a scene name from the SceneAttribute on a BaseScene type and loads that
 * scene by name through Unity's SceneManager. Each coroutine load first records ActiveScene as
 * PreviousScene. One coroutine step after SceneManager.LoadScene, it unloads that previous scene
 * and invokes the caller's callback with the supplied state. Convenience methods wrap this for the
 * game, travel and prestige scenes. The prestige variant also writes the static action and bucket
 * that PrestigeScene reads when it is enabled.
 */
using MelleVel.Persisting.Base;
using MelleVel.Scenes.Attributes;
using MelleVel.Scenes.Base;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Tutorial;
using MelleVel.Scenes.Prestige;
using MelleVel.Scenes.Travel;
using System;
using System.Collections;
using System.Linq;
using UnityEngine.SceneManagement;
using Zenject;
using LoadSceneMode = UnityEngine.SceneManagement.LoadSceneMode;

namespace MelleVel.Scenes
{
    public class StageManager : BasePersistingSubManager
    {
        protected BaseScene PreviousScene;

        public override int EventExecutionOrder => 0;

        public BaseScene ActiveScene { get; set; }

        public void LoadGameScene()
        {
            LoadSceneAsync<GameScene>(LoadSceneMode.Single);
        }

        /// <summary>
        /// OnComplete is adapted to the state-taking callback form by ignoring the null state.
        /// </summary>
        public void LoadGameScene(Action OnComplete, Action<float> OnProgress = null)
        {
            LoadSceneAsync<GameScene, object>(LoadSceneMode.Single, null,
                p => { OnComplete?.Invoke(); }, OnProgress);
        }

        public void LoadPrestigeScene(PrestigeScene.BucketAction Action, PrestigeScene.BaseBucket Bucket)
        {
            PrestigeScene.Action = Action;

            PrestigeScene.BucketData = Bucket;
            LoadSceneAsync<PrestigeScene>(LoadSceneMode.Single);
        }

        public void LoadTravelScene(Action CallBack)
        {
            // Wraps the parameterless callback in a callback that takes an object state, and
            // passes a null state.
            LoadTravelScene<object>(p => { CallBack?.Invoke(); }, null);
        }

        public void LoadTravelScene<TState>(Action<TState> CallBack, TState State)
        {
            LoadSceneAsync<TravelScene, TState>(LoadSceneMode.Single, State, CallBack);
        }

        public virtual void OnAfterSceneLoaded()
        {
            UnloadScene(PreviousScene);
        }

        public virtual void OnBeforeSceneLoad()
        {
            PreviousScene = ActiveScene;
        }

        public T GetScene<T>() where T : BaseScene
        {
            // Direct cast: throws InvalidCastException when the active scene is another type, and
            // returns null when ActiveScene is null.
            return (T) ActiveScene;
        }

        public void LoadSceneAsync<TScene>(LoadSceneMode LoadMode) where TScene : BaseScene
        {
            LoadSceneAsync<TScene, object>(LoadMode, null, null);
        }

        public void LoadSceneAsync<TScene, TState>(LoadSceneMode LoadMode, TState State, Action<TState> CallBack)
            where TScene : BaseScene
        {
            LoadSceneAsync<TScene, TState>(LoadMode, State, CallBack, null);
        }

        public void LoadSceneAsync<TScene, TState>(LoadSceneMode LoadMode, TState State, Action<TState> CallBack,
            Action<float> ProgressCallBack) where TScene : BaseScene
        {
            StartCoroutine(LoadSceneAsyncInternal<TScene, TState>(LoadMode, State, CallBack, ProgressCallBack));
        }

        /// <summary>
        /// A type without a SceneAttribute gives a null name, so nothing loads and the callback is
        /// never called.
        /// </summary>
        protected IEnumerator LoadSceneAsyncInternal<TScene, TState>(LoadSceneMode LoadMode, TState State,
            Action<TState> CallBack, Action<float> ProgressCallBack) where TScene : BaseScene
        {
            var SceneName = GetSceneName<TScene>();

            if (SceneName != null)
            {
                OnBeforeSceneLoad();
                SceneManager.LoadScene(SceneName, LoadMode);

                // Yields one frame so that the LoadScene call, which Unity completes on the next
                // frame, has taken effect before the old scene is unloaded and the callback runs.
                yield return true;

                OnAfterSceneLoaded();

                CallBack?.Invoke(State);
            }
        }

        /// <summary>
        /// Loads with no coroutine step afterwards: PreviousScene is recorded, but
        /// OnAfterSceneLoaded is not called from here.
        /// </summary>
        public void LoadScene<T>(LoadSceneMode mLoadSceneMode) where T : BaseScene
        {
            var SceneName = GetSceneName<T>();
            if (SceneName != null)
            {
                OnBeforeSceneLoad();
                SceneManager.LoadScene(GetSceneName<T>(), mLoadSceneMode);
            }
        }

        protected void UnloadScene(BaseScene mActiveScene)
        {
            // Skips a null scene and a scene whose Unity Scene handle is no longer valid.
            if (mActiveScene != null && mActiveScene.Scene.IsValid())
            {
                SceneManager.UnloadSceneAsync(mActiveScene.Scene);
            }
        }
        protected string GetSceneName<T>() where T : BaseScene
        {
            // Inherited attributes count too, and when several match, the first one returned is
            // used.
            return typeof(T).GetCustomAttributes(typeof(SceneAttribute), true).Select(x => (SceneAttribute) x)
                .FirstOrDefault()?.SceneName;
        }
    }
}
