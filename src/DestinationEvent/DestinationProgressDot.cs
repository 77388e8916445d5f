/*
 * A progress marker whose fill image is enabled only when its reward has been achieved.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.DestinationEvent
{
    public class DestinationProgressDot : MonoBehaviour
    {
        public Image OnImage;
        
        public void Setup(bool IsAchieved)
        {
            this.OnImage.enabled = IsAchieved;
        }
    }
}
