/*
 * Queues toast messages and shows at most one new toast per frame using a pool of Toast items.
 * CreateToast resolves localized text and enqueues it. Update takes a pooled item, or reuses the
 * oldest on-screen one when the pool gives none, fills it, then slides every active item into a
 * row with the newest first. Items come back through RestoreToastObject when their animation ends.
 * Instance is set in OnEnable, and the LocalizationManager is injected by Zenject.
 */
using MelleVel.Assets;
using MelleVel.Scenes.Game.Elements.Base;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using MelleVel.Localization;
using DG.Tweening;

namespace MelleVel.Scenes.Game.Toast
{
    /// <summary>
    /// Queued payload; a null Icon makes Toast use the manager's DefaultIcon.
    /// </summary>
    public class ToastData
    {
        public Sprite Icon;
        public string Message;
    }

    public class ToastManager : BaseGameSceneComponent
    {
        public PoolManager PoolManager;
        public Toast ToastPreset;
        public Sprite DefaultIcon;
        public UnlockToastManager UnlockToastManager;

        public static ToastManager Instance { get; protected set; }

        public Queue<ToastData> ToastToCreate = new Queue<ToastData>();

        public List<GameObject> ActiveToastObjects = new List<GameObject>();

        protected LocalizationManager LocalizationManager;

        public void OnEnable()
        {
            Instance = this;

            // Sets up the pool with the preset, a count of 10 and the preset's parent, and gives
            // each generated item a reference to this manager so it can return itself.
            PoolManager.Set(ToastPreset.gameObject, 10, ToastPreset.transform.parent)
                .SetEachCallBack((GameObject Obj) =>
                {
                    var toast = Obj.GetComponent<Toast>();
                    toast.ToastManager = Instance;
                })
                .GenerateObjects();
        }

        public void CreateToast(LocalizedTextParameters message)
        {
            CreateToast(null, message);
        }

        public void CreateToast(Sprite Icon, LocalizedTextParameters Message)
        {
            // Empty text is dropped here; a null Message passes this check and goes on to Resolve.
            if (Message != null && string.IsNullOrEmpty(Message.Text))
                return;

            var msg = LocalizationManager.Resolve(Message);
            // Resolved text that is null or begins with '!' is never queued or shown.
            if (msg != null && msg[0] != '!')
            {
                ToastData toast = new ToastData
                {
                    Icon = Icon,
                    Message = msg
                };
                ToastToCreate.Enqueue(toast);
            }
        }

        public void Update()
        {
            // If neither the pool nor the active list yields an item, the entry stays queued and
            // is tried again next frame.
            if (ToastToCreate.Count > 0)
            {
                var obj = PoolManager.Pull();

                if (obj == null)
                {
                    // When the pool gives nothing, the oldest active item (index 0) is taken over;
                    // Toast.Create resets it, which stops its running sequence.
                    if (ActiveToastObjects.Count > 0)
                    {
                        obj = ActiveToastObjects[0];
                        ActiveToastObjects.RemoveAt(0);
                    }
                }

                if (obj != null)
                {
                    ActiveToastObjects.Add(obj);

                    var toast = obj.GetComponent<Toast>();
                    var temp = ToastToCreate.Dequeue();
                    toast.Create(temp.Message, temp.Icon);

                    var objList = ActiveToastObjects.ToArray();
                    // Reversed so the newest item gets i=0 and the oldest the largest offset.
                    objList = objList.Reverse().ToArray();
                    if (objList.Length > 0)
                    {
                        // Drops the previous layout tweens so items are not driven toward two
                        // targets at once.
                        DOTween.Kill("ToastManager-Adjust");

                        for (int i = 0; i < objList.Length; i++)
                        {
                            // Example: with a preset width of 300, i=0 gives X=20, i=1 gives 340
                            // and i=2 gives 660; each is negated and tweened over 0.4 s.
                            float X = (ToastPreset.rectTransform.sizeDelta.x + 20) * i + 20f;
                            (objList[i].transform as RectTransform).DOAnchorPosX(-X, .4f).SetId("ToastManager-Adjust");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called by Toast when its sequence completes; removes the item from the active list if it
        /// is there, resets it to x=270 and hands it back to the pool.
        /// </summary>
        public void RestoreToastObject(GameObject gameObject)
        {
            if (ActiveToastObjects.Contains(gameObject))
                ActiveToastObjects.Remove(gameObject);

            gameObject.GetComponent<Toast>().Reset();
            PoolManager.Put(gameObject);
        }

        [Inject]
        public void Construct(LocalizationManager localizationManager)
        {
            LocalizationManager = localizationManager;
        }
    }
}
