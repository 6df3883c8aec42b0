/*
 * Holds the UI references for one offline summary panel. BattleReturned fills its texts and wires
 * its buttons, and treats the optional fields as absent when null.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class BattleReturnedLoot : MonoBehaviour
{
	public TextMeshProUGUI timeAwayText;
	public TextMeshProUGUI lootFoundText;
	public TextMeshProUGUI lootLostText;
	public TextMeshProUGUI spLostText;
	public TextMeshProUGUI goldLostText;
	public TextMeshProUGUI upgradePrompt;
	public GameObject continueButtonContainer;
	public Button continueButton;
	public GameObject doubleButtonContainer;
	public Button continueDoubleButton;
	public Button exitButton;
}
