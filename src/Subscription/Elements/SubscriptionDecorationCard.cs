/*
 * Fills a subscription card with a decoration item's localized message and the icon of its first
 * skin that is not null.
 */
using MelleVel.ItemDecoration;
using MelleVel.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;
using MelleVel.ItemDecoration.Settings;
using UniRx;
using MelleVel.ItemDecoration.Elements;

namespace MelleVel.Subscription.Elements
{
    public class SubscriptionDecorationCard : MonoBehaviour
    {
        public Image ImageIcon;
        public TextMeshProUGUI TextMessage;

        protected ItemDecorationManager ItemDecorationManager;

        public void Setup(ItemDecorationSetting ItemSetting)
        {
            if ( TextMessage != null )
            {
                // TextMessage is optional; ItemDecorationManager comes from Construct and must be
                // injected before Setup is called.
                TextMessage.SetLocalText(ItemDecorationManager.GetMessageForCard(ItemSetting));
            }

            // Takes the first non-null skin and sets its icon; the subscription ends when the
            // GameObject is disabled or this component is destroyed.
            ItemSetting.SkinBundle.Skin
                                  .Where(x => x != null)
                                  .FirstOrDefault()
                                  .TakeUntilDisable(gameObject)
                                  .Subscribe(Skin =>
                                  {
                                      if ( Skin == null )
                                      {
                                          return;
                                      }
                                      ImageIcon.sprite = Skin.Icon;
                                  })
                                  .AddTo(this);
        }

        [Inject]
        public void Construct(ItemDecorationManager ItemDecorationManager)
        {
            this.ItemDecorationManager = ItemDecorationManager;
        }
    }
}
