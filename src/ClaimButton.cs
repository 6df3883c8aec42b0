/*
 * Holds the claim button's labels and gem icon so callers can set the button and gem texts, the
 * gem text's alignment and the icon's visibility. The button label is set to the localised claim
 * string on Awake.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClaimButton : MonoBehaviour {

    public TextMeshProUGUI claimButtonText;
    public TextMeshProUGUI claimGemText;
	public Image claimGemImage;

    void Awake() {
        SetClaimButtonText(Localisation.LocString("ACHIEVEMENTS_CLAIM"));
    }

    public void SetClaimButtonText(string textToShow) {
        claimButtonText.text = textToShow;
    }

    public void SetClaimGemText(string textToShow) {
        claimGemText.text = textToShow;
    }

    public void AlignLeft(bool alignLeft) {
        if(alignLeft) {
            claimGemText.alignment = TextAlignmentOptions.MidlineLeft;
        }
        else {
            claimGemText.alignment = TextAlignmentOptions.Midline;
        }
    }

	public void ShowGemIcon(bool showGem) {
		claimGemImage.gameObject.SetActive(showGem);
	}
}
