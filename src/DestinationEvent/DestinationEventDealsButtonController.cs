/*
 * Moves a deals button's content between two offsets, depending on whether the first-purchase sale
 * is active, and toggles the gem offers menu when the button is clicked. Zenject calls Construct
 * with the scene and managers, and Refresh needs that to have run before it reads
 * Sale2xFirstPurchaseManager. OnEnable shows the content and turns the whole object off when no
 * event setting is present. Update calls Refresh every frame, and Refresh writes the anchored
 * position only when it differs from the target.
 */
using MelleVel.DestinationEvent;
using MelleVel.DestinationEvent.Elements;
using MelleVel.Extensions;
using MelleVel.Scenes.Game;
using MelleVel.SpecialOffers;
using MelleVel.State;
using UnityEngine;
using Zenject;

namespace Mellevel.DestinationEvent
{
    public class DestinationEventDealsButtonController : BaseDestinationEventElement
    {
        public GameObject contentRoot;

        /// <summary>
        /// These offsets are written to the content root's anchoredPosition. With the defaults, the
        /// inactive-sale layout sits 34 units higher on y.
        /// </summary>
        public Vector2 SaleActiveContentPosition = new Vector2(0f, 0f);
        public Vector2 SaleNotActiveContentPosition = new Vector2(0f, 34f);

        /// <summary>
        /// The field starts empty and ContentRootRectTransform fills it on first access.
        /// </summary>
        protected RectTransform mContentRootRectTransform;
        protected GameScene GameScene;
        protected PlayerStateManager PlayerStateManager;
        protected DestinationEventManager DestinationEventManager;
        protected Sale2xFirstPurchaseManager Sale2xFirstPurchaseManager;

        /// <summary>
        /// contentRoot must carry a RectTransform, since Refresh reads and writes its
        /// anchoredPosition through this property.
        /// </summary>
        protected RectTransform ContentRootRectTransform
        {
            get
            {
                if (mContentRootRectTransform == null)
                {
                    mContentRootRectTransform = contentRoot.GetComponent<RectTransform>();
                }
                return mContentRootRectTransform;
            }
        }

        [Inject]
        public void Construct(GameScene gameScene, DestinationEventManager destinationEventManager, PlayerStateManager playerStateManager, Sale2xFirstPurchaseManager sale2xFirstPurchaseManager)
        {
            GameScene = gameScene;
            DestinationEventManager = destinationEventManager;
            PlayerStateManager = playerStateManager;
            Sale2xFirstPurchaseManager = sale2xFirstPurchaseManager;
        }

        public void OnButtonClicked()
        {
            GameScene.ToggleGemOffersMenu();
        }

        public void OnEnable()
        {
            contentRoot.SetActiveOptimized(true);
            
            // Turning the object off also stops Update, so Refresh does not run for a button
            // without an event setting.
            if(EventSetting == null)
            {
                this.gameObject.SetActive(false);
            }
        }

        public void Update()
        {
            Refresh();
        }

        public void Refresh()
        {
            // When contentRoot is unassigned, the lazy RectTransform lookup is skipped entirely.
            if (contentRoot != null)
            {
                var currentPosition = ContentRootRectTransform.anchoredPosition;
                // With the defaults, an active sale gives (0, 0) and an inactive one gives (0,
                // 34).
                var destinationPosition = Sale2xFirstPurchaseManager.IsSaleActive ? SaleActiveContentPosition : SaleNotActiveContentPosition;

                // Comparing first avoids writing the same position to the RectTransform on every
                // frame.
                if(destinationPosition != currentPosition)
                {
                    ContentRootRectTransform.anchoredPosition = destinationPosition;
                }
            }
        }
    }
}
