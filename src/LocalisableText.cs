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

		// Restores the material after the font swap, so TMP does not replace it with the new
		// font's default.
		Material material = textElement.material;
		textElement.font = Localisation.LocFont (textElement.font);
		textElement.material = material;
	}
}
