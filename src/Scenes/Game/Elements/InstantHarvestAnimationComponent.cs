/*
 * Spawns a one-shot instant harvest animation prefab from Resources at (0, 0, -12).
 * OnAnimationComplete destroys the instance it runs on.
 */
using UnityEngine;
using MelleVel.Scenes.Game;
using MelleVel.Extensions;
using DG.Tweening;
using UniRx;

namespace MelleVel.Scenes.Game.Elements
{
    public class InstantHarvestAnimationComponent : MonoBehaviour
    {
        public static void Show()
        {
            GameObject ProfitAnimationPrefab= GameObject.Instantiate((GameObject)Resources.Load("Prefabs/Elements/[Preset] Instant Harvest Animation"));
            ProfitAnimationPrefab.transform.position = new Vector3(0, 0, -12);
        }
        public void OnAnimationComplete(){
            GameObject.Destroy(this.gameObject);
        }
    }
}
