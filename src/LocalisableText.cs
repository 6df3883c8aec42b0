using UnityEngine;
using TMPro;

public class LocalisableText : MonoBehaviour 
{
	public TextMeshProUGUI localiseText;
	public TextMeshProUGUI localiseTextPro;
	public bool forceAttempt;

	private bool localised;

	void Start()
	{
		Localise ();
	}

	/// <summary>
	/// Localise is called from both Awake and Start, and also by the ready callback; the localised
	/// flag makes sure it runs only once.
	/// </summary>
	void Awake()
	{
		Localise ();
	}

	private void Localise()
	{
		if (localised)
			return;

		// forceAttempt localises before data is ready, using whatever strings are loaded at that
		// point.
		if (!AssetsManager.DataReady () && !forceAttempt) {
			AssetsManager.TellMeWhenDataReady (new System.Action (Localise));
			return;
		}

		TextMeshProUGUI textElement = GetTextElement ();
		if (textElement == null)
			return;

		string text = textElement.text;
		text = Localisation.LocString (text);
		textElement.text = text;

		LocaliseFont ();

		localised = true;
	}

	private TextMeshProUGUI GetTextElement()
	{
		TextMeshProUGUI textElement = null;
		if (localiseTextPro != null) {
			textElement = localiseTextPro;
		} else {
			textElement = localiseText;
		}

		if (textElement == null) {
			textElement = GetComponent<TextMeshProUGUI> ();
		}

		return textElement;
	}

	public void LocaliseFont()
	{
		TextMeshProUGUI textElement = GetTextElement ();
		if (textElement == null)
			return;

		// Restores the material when the font stays the same, so TMP does not replace it with the
		// font's default; a new font keeps its own material and atlas.
		Material material = textElement.material;
		TMP_FontAsset oldFont = textElement.font;
		textElement.font = Localisation.LocFont (oldFont);
		if (textElement.font == oldFont)
			textElement.material = material;
	}
}
