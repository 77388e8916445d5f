/*
 * Holds the name, multiplier text and icon references for one boost row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.ItemDecoration.Popups
{ 
    public class DecorationItemBoostItem : MonoBehaviour
    {
        public TextMeshProUGUI TextBoostName;
        public TextMeshProUGUI TextMultiplier;
        public Image ImageBoostIcon;
    }
}
