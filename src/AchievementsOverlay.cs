/*
 * Holds the per-stage reward text rows that panels fill in by index.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class AchievementsOverlay : MonoBehaviour
{
  public List<TextMeshProUGUI> rewardIconText;
  public List<TextMeshProUGUI> rewardText;
}
