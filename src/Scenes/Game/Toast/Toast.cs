/*
 * One pooled toast item. Create resets it, sets the localized text and an icon, falling back to
 * the manager's default, then activates it. Activation runs OnEnable, which plays a fade-in, hold
 * and fade-out sequence. When that sequence ends, the item deactivates and returns itself to its
 * ToastManager, which must be assigned before Create is called with a null icon.
 */
using DG.Tweening;
using MelleVel.Localization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Scenes.Game.Toast
{
    public class Toast : MonoBehaviour
    {
        public ToastManager ToastManager { get; set; }

        public TextMeshProUGUI Message;
        public Image Icon;

        public RectTransform rectTransform => GetComponent<RectTransform>();

        public string AnimID => "ToastItem-" + gameObject.name;

        public float Opacity
        {
            // Reads alpha only from the first Graphic found, while the setter writes it to all of
            // them.
            get { return GetComponentInChildren<Graphic>().color.a; }
            set
            {
                // Writing the same alpha to every Graphic makes text and icon fade together.
                GetComponentsInChildren<Graphic>().ToList().ForEach(g =>
                {
                    var color = g.color;
                    color.a = value;
                    g.color = color;
                });
            }
        }

        public void Create(string message)
        {
            Create(message, null);
        }

        public void Create(string message, Sprite icon)
        {
            Reset();

            Message.SetLocalText(message);

            if (icon != null)
                Icon.sprite = icon;
            else
                Icon.sprite = ToastManager.DefaultIcon;

            gameObject.SetActive(true);
        }

        public void Reset()
        {
            // Stops any sequence tagged with this item's AnimID, so a reused item does not finish
            // an old fade and return itself while showing new text.
            DOTween.Kill(AnimID);
            gameObject.SetActive(false);
            var rect = (gameObject.transform as RectTransform);
            // Parks the item at x=270; ToastManager then tweens it into its slot.
            rect.anchoredPosition = new Vector2(270, rect.anchoredPosition.y);
        }

        public void OnEnable()
        {
            var sequence = DOTween.Sequence().SetId(AnimID);
            // Timeline: 0.3 s fade to 1, 2.4 s hold, 0.3 s fade to 0, about 3 s in total.
            sequence.Append(DOTween.To(() => Opacity, x => Opacity = x, 1, .3f));
            sequence.AppendInterval(2.4f);
            sequence.Append(DOTween.To(() => Opacity, x => Opacity = x, 0, .3f));
            sequence.AppendCallback(AnimationComplete);
            sequence.Play();
        }

        public void AnimationComplete()
        {
            // Without a manager the item stays active at zero opacity rather than going back to
            // the pool.
            if (ToastManager != null)
            {
                gameObject.SetActive(false);
                ToastManager.RestoreToastObject(gameObject);
            }
        }
    }
}
