/*
 * Drives the friend drone that carries a gift. While GiftAttached is set, Update keeps the gift
 * container pinned to the drone each frame. DroneDropGift detaches the gift and tweens it to a
 * target point, then fades it out. Update also starts the drone sound event when the drone becomes
 * active in the hierarchy and stops it when the drone goes inactive. The soundPlaying flag ensures
 * each transition sends only one event.
 */
using DG.Tweening;
using Fabric;
using MelleVel.Facebook;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Elements.Base;
using MelleVel.Settings;
using MelleVel.Sound;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Elements
{
    public class FriendsBoostComponent : MonoBehaviour
    {
        public GameObject SubContainer;
        public BaseFake3D Drone;
        public GameObject GiftContainer;
        public SpriteRenderer GiftBox;
        public Image FriendImage;

        protected bool isAnimating = false;
        public bool GiftAttached = false;
        protected int PlotIndex = -1;
        protected bool soundPlaying = false;
        
        // Objects
        protected GameSettingsManager GameSettingsManager;
        protected FacebookManager FacebookManager;
        protected DownloadManager DownloadManager;
        protected SoundManager SoundManager;
        protected GameScene GameScene;

        protected void DroneDropGift(Vector3 position)
        {
            // Clearing this first stops Update from snapping the gift back to the drone while the
            // tween moves it.
            GiftAttached = false;
            // Moves the gift box to the target over 1.2 seconds, then fades its sprite to
            // transparent over 0.1 seconds.
            DOTween.Sequence()
                .Append(GiftBox.transform.DOMove(position, 1.2f, false))
                .Append(GiftBox.DOFade(0f, 0.1f).SetEase(Ease.Linear))
                .AppendCallback(() =>
                {
                })
                .Play();
        }

        /// <summary>
        /// Returns the angle of the vector from vec1 to vec2, in radians, from Mathf.Atan2. For
        /// example, (0,0) to (0,1) gives about 1.571 (π/2).
        /// </summary>
        float AngleBetweenVector2(Vector2 vec1, Vector2 vec2)
        {
            var difference = vec2 - vec1;
            float y = difference.y;
            float x = difference.x;

            float angle = Mathf.Atan2(y, x);
            return angle;
        }

        public void Update()
        {
            if (GiftAttached == true)
            {
                GiftContainer.transform.position = Drone.transform.position;
            }

            // soundPlaying records the last event sent, so the play and stop events fire once per
            // change of drone activity and not on every frame.
            if (Drone.gameObject.activeInHierarchy == true && soundPlaying == false)
            {
                soundPlaying = true;
                SoundManager.TriggerEvent("OnFriendDroneStarted", EventAction.PlaySound);
            }
            else if (Drone.gameObject.activeInHierarchy == false && soundPlaying == true)
            {
                soundPlaying = false;
                // The same event is sent with the StopSound action when the drone goes inactive.
                SoundManager.TriggerEvent("OnFriendDroneStarted", EventAction.StopSound);
            }
        }

        #region Dependency Injection

        /// <summary>
        /// Zenject injects the scene services here.
        /// </summary>
        [Inject]
        public void Construct
            (GameSettingsManager gameSettingsManager
            , FacebookManager facebookManager
            , DownloadManager downloadManager
            , SoundManager soundManager
            , GameScene gameScene
            )
        {
            GameSettingsManager = gameSettingsManager;
            FacebookManager = facebookManager;
            DownloadManager = downloadManager;
            SoundManager = soundManager;
            GameScene = gameScene;
        }

        #endregion Dependency Injection
    }
}
