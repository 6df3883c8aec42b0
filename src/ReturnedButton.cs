/*
 * Holds the claim button, its text, gold and sp labels, claimed marker and type.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReturnedButton : MonoBehaviour {
	public Button claimButton;
	public TMPro.TextMeshProUGUI buttonText;
	public TMPro.TextMeshProUGUI gold;
	public TMPro.TextMeshProUGUI sp;
	public GameObject claimed;

	public string type = string.Empty;
}
