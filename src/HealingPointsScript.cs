using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Header counter of the castle's healing points out of its maximum.
/// </summary>
public class HealingPointsScript : MonoBehaviour
{
    public Text pointsText;
    public Image fillImage;

    public void Populate()
    {
        pointsText.text = StaticData.MyCastle.healing_points + "/" + StaticData.MyCastle.healing_points_max;
        fillImage.fillAmount = (float)StaticData.MyCastle.healing_points / StaticData.MyCastle.healing_points_max;
    }
}
