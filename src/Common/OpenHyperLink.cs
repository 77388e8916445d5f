/*
 * Opens the link under a click in a TextMeshPro text: the link's ID is used as the URL and passed
 * to the injected GameSettingsManager.
 */
using MelleVel.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace MelleVel.Common {
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class OpenHyperLink : MonoBehaviour, IPointerClickHandler {

        protected TextMeshProUGUI mTextMeshPro;

        /// <summary>
        /// Called by Zenject to supply the settings manager that opens URLs.
        /// </summary>
        [Inject]
        public void Construct(GameSettingsManager GameSettingsManager) {
            this.GameSettingsManager = GameSettingsManager;
        }

        protected GameSettingsManager GameSettingsManager;
        
        protected TextMeshProUGUI TextMeshPro {
            get {
                // Looked up once and then cached.
                return mTextMeshPro ?? (mTextMeshPro = GetComponent<TextMeshProUGUI>());
            }
        }

        public void OnPointerClick(PointerEventData eventData) {
            // Hit-tests with the mouse position and the main camera; -1 means no link was hit.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(TextMeshPro, Input.mousePosition, Camera.main);

            if (linkIndex != -1) {
                TMP_LinkInfo linkInfo = TextMeshPro.textInfo.linkInfo[linkIndex];
                var url = linkInfo.GetLinkID();
                GameSettingsManager.OpenURL(url);
            }
        }

    }

}
