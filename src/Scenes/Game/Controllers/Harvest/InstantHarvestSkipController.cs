using System;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Controllers.Harvest
{
    /// <summary>
    /// The tap-to-skip layer shown while an instant harvest plays; one at a time. A tap runs the
    /// skip callback once and removes the layer.
    /// </summary>
    public class InstantHarvestSkipController : MonoBehaviour
    {
        protected static InstantHarvestSkipController Instance;
        protected Action SkipCallBack;

        public static void Show(DiContainer Container, Action SkipCallBack)
        {
            Hide();
            Instance = Container.InstantiateComponent<InstantHarvestSkipController>(new GameObject("InstantHarvestSkip"));
            Instance.SkipCallBack = SkipCallBack;
        }

        public static void Hide()
        {
            if (Instance != null)
            {
                Destroy(Instance.gameObject);
            }
            Instance = null;
        }

        public void OnSkipClicked()
        {
            var CallBack = this.SkipCallBack;
            this.SkipCallBack = null;
            if (CallBack != null)
            {
                CallBack();
            }
            Hide();
        }
    }
}
