using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Header counter of the player's discovery points out of the most that can be held.
/// </summary>
public class DiscoveryPointsScript : MonoBehaviour
{
    public Text pointsText;
    public Image fillImage;

    public void Populate()
    {
        pointsText.text = StaticData.Player.discovery_points + "/" + StaticData.MAX_DISCOVERY_POINTS;
        fillImage.fillAmount = (float)StaticData.Player.discovery_points / StaticData.MAX_DISCOVERY_POINTS;
    }
}
