/*
 * Holds one reward row's icon and quantity label, filled by TournamentRewardCard.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TournamentRewardCardRow : MonoBehaviour
{
    public Image              Icon;
    public TextMeshProUGUI    QuantityLabel;
}
