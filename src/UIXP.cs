using TMPro;
using UnityEngine;

/// <summary>
/// Shows a skill point total as rounded text and colours it to signal whether an upgrade is
/// affordable.
/// </summary>
public class UIXP : MonoBehaviour {
	public TextMeshProUGUI xp;
	public Color noUpgradeColor = Color.white;
	public Color upgradeColor = Color.green;

	IdleNumber spValue;

	public void Reset() {
		// Zeroes the stored value and the displayed text together.
		spValue = 0.0f;
		SetSP(0.0f);
	}
	
	public void SetSP(IdleNumber newSP) {
		spValue = newSP;
		xp.text = spValue.ToRoundedString();
	}
	
	public void SetCanUpgrade(bool canUpgrade) {
		if (canUpgrade) {
			xp.color = upgradeColor;
		} else {
			xp.color = noUpgradeColor;
		}
	}
}
