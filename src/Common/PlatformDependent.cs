using MelleVel.Extensions;
using UnityEngine;

namespace MelleVel.Common
{

    public class PlatformDependent : MonoBehaviour
    {

        public Platforms SupportedPlatform;

        /// <summary>
        /// The platform flags are fixed here, so Android and All objects stay active and iOS-only
        /// objects are deactivated.
        /// </summary>
        public void OnEnable()
        {
            bool isAndroid = true;
            bool isiOS = false;

            var platformCheck = SupportedPlatform == Platforms.All ||
                (SupportedPlatform == Platforms.Android && isAndroid) ||
                (SupportedPlatform == Platforms.iOS && isiOS);

            if(!platformCheck) {
                gameObject.SetActiveOptimized(false);
            }
        }

    }

}
