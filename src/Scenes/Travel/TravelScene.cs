/*
 * Transition scene that stops the harvest sound, waits briefly and then returns to the game scene.
 * LocationManager may hold a skin bundle for the visited location that has not downloaded yet. In
 * that case the scene asks RemoteAssetsManager for it at urgent priority and waits five seconds.
 * If the bundle is still missing, it forces the location back to the main farm before loading the
 * game scene.
 */
using System.Collections;
using System.Collections.Generic;
using MelleVel.DataTypes;
using MelleVel.Persisting;
using MelleVel.Scenes.Attributes;
using MelleVel.Scenes.Base;
using MelleVel.Scenes.Prestige;
using MelleVel.Utils;
using UnityEngine;
using Zenject;
using MelleVel.Location;
using MelleVel.RemoteAssets;
using DG.Tweening;
using MelleVel.Sound;


namespace MelleVel.Scenes.Travel
{
    [Scene("Travel")]
    public class TravelScene : BaseScene
    {
        public override bool AllowDataSaveOnPaused => false;

        public override void OnEnable()
        {
            SoundManager.Instance.TriggerEvent("OnHarvestStarted", Fabric.EventAction.StopSound);
            StartCoroutine(LoadGameScene());
        }

        protected IEnumerator LoadGameScene()
        {
            yield return new WaitForSeconds(0.2f);
            yield return new WaitForEndOfFrame();

            if (LocationManager.VisitingSkinBundle != null){
                var SkinBundle = LocationManager.VisitingSkinBundle;

                if(!SkinBundle.HasDownloaded.Value){
                    // The loop below polls every 0.1 seconds but never checks HasDownloaded, so it
                    // always waits the full five seconds, even when the download finishes early.
                    var endTime = Time.time + 5;
                    RemoteAssetsManager.LoadPrefab(SkinBundle.SkinID, RemoteAssetsManager.Priorities.Urgent,(obj)=>{},(arg1,arg2,arg3)=>{});

                    while(Time.time <= endTime){
                        yield return new WaitForSeconds(0.1f);
                    }
                }

                if(!SkinBundle.HasDownloaded.Value){
                    Debug.LogWarning("Asset manager does not have skin: " + SkinBundle.SkinID + ", aborting load of Vegas");
                    LocationManager.ForceLocationToMainFarm();
                }
            }

            StageManager.LoadGameScene();
        }
    }
}
