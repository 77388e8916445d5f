/*
 * Transition scene that either harvests (prestige) or loads external save data, then returns to
 * the game scene. Callers set the static Action and BucketData before this scene loads. OnEnable
 * reads them and starts one of three coroutines, and each waits 0.2 seconds plus a frame end
 * before acting. The harvest path sets DidPrestige and stores its result in the static
 * HarvestInformation, where the next scene can read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MelleVel.DataTypes;
using MelleVel.Scenes.Attributes;
using MelleVel.Scenes.Base;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Prestige
{
    public struct HarvestInformation
    {
        /// <summary>
        /// Creates DebugInfo on first use and keeps only the first value stored per key; a later
        /// call with the same key is ignored.
        /// </summary>
        public void AddVar(string v1, object v2)
        {
            if (DebugInfo == null)
            {
                DebugInfo = new Dictionary<string, object>();
            }

            if (!DebugInfo.ContainsKey(v1))
            {
                DebugInfo.Add(v1, v2);
            }
        }


        
        public Dictionary<string, object> DebugInfo;

        public int Season;

        public Currency Cash;
        public Currency OriginalCash;
        public Currency BonusCash;
        public double Bonus;
        public Currency DecorationCash;
    }
    

    [Scene("Prestige")]
    public class PrestigeScene : BaseScene
    {
        public enum BucketAction
        {
            Prestige,
            Load
        }

        /// <summary>
        /// Static, so the value set before the scene load is still there when this scene's OnEnable
        /// runs; it defaults to Prestige.
        /// </summary>
        public static BucketAction Action = BucketAction.Prestige;

        public static BaseBucket BucketData;

        public static bool DidPrestige;
        public static HarvestInformation HarvestInformation;

        public override bool AllowDataSaveOnPaused => false;


        public override void OnEnable()
        {
            // Kills every running tween without completing it, so tweens left from the previous
            // scene do not run during the transition.
            DOTween.KillAll(false);
            base.OnEnable();

            // Action and bucket type must agree. For example, Action Load with a PrestigeBucket
            // falls to the final branch and only reloads the game scene.
            if (Action == BucketAction.Prestige && BucketData is PrestigeBucket)
            {
                StartCoroutine(PrestigeAsync());
            }
            else if (Action == BucketAction.Load && BucketData is LoadBucket)
            {
                StartCoroutine(LoadAsync());
            }
            else
            {
                StartCoroutine(LoadGameScene());
            }
        }


        protected IEnumerator PrestigeAsync()
        {
            yield return new WaitForSeconds(0.2f);
            yield return new WaitForEndOfFrame();

            DidPrestige = true;
            HarvestInformation = PlayerStateManager.DoHarvest();

            StageManager.LoadGameScene();
        }


        protected IEnumerator LoadAsync()
        {
            yield return new WaitForSeconds(0.2f);
            yield return new WaitForEndOfFrame();

            var LoadBucketData = BucketData as LoadBucket;

            PlayerStateManager.PlayerStateSaveManager.LoadExternal(LoadBucketData.GameData);
            StageManager.LoadGameScene();
        }

        protected IEnumerator LoadGameScene()
        {
            yield return new WaitForSeconds(0.2f);
            yield return new WaitForEndOfFrame();
            StageManager.LoadGameScene();
        }

        public abstract class BaseBucket
        {
        }

        public class PrestigeBucket : BaseBucket
        {
        }

        public class LoadBucket : BaseBucket
        {
            public string GameData;
        }
    }
}
