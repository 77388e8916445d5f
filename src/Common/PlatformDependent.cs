using MelleVel.Extensions;
using UnityEngine;

namespace MelleVel.Common
{

    public class PlatformDependent : MonoBehaviour
    {

        public Platforms SupportedPlatform;

        /// <summary>
        /// The platform flags follow the build target, so All objects and objects for that platform
        /// stay active and objects for other platforms are deactivated.
        /// </summary>
        public void OnEnable()
        {
#if UNITY_ANDROID
            bool isAndroid = true;
#else
            bool isAndroid = false;
#endif
#if UNITY_IOS
            bool isiOS = true;
#else
            bool isiOS = false;
#endif

            var platformCheck = SupportedPlatform == Platforms.All ||
                (SupportedPlatform == Platforms.Android && isAndroid) ||
                (SupportedPlatform == Platforms.iOS && isiOS);

            if(!platformCheck) {
                gameObject.SetActiveOptimized(false);
            }
        }

    }

}
