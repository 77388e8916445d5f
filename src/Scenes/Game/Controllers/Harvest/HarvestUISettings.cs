using System;
using MelleVel.Scenes.Game.Elements.UI;
using TMPro;

namespace MelleVel.Scenes.Game.Controllers.Harvest
{
    /// <summary>
    /// The harvest summary slide and its texts, set in the inspector.
    /// </summary>
    [Serializable]
    public class HarvestUISettings
    {
        public TextMeshProUGUI NoProfitText;
        public TextMeshProUGUI CashReceivedText;
        public TextMeshProUGUI MessageText;
        public TextMeshProUGUI SeasonText;
        public SlideComponent Slide;
    }
}
