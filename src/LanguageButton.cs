/*
 * Holds one entry of the language list: its code, flag and name, a click handler, and a frame
 * colour that marks the selected entry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LanguageButton : MonoBehaviour
{    
    // references
    public Image frame;
    public Image flagImage;
    public TextMeshProUGUI nameText;
    public Button button;

    // data
    public string languageCode = string.Empty;

    // public methods
    public void Init(string newCode, Sprite flagSprite, string languageName, Action onClicked)
    {
        languageCode = newCode;

        flagImage.sprite = flagSprite;
        nameText.text = languageName;

        ButtonEvents.AddClickEvent(button, onClicked);
    }

    /// <summary>
    /// Unbinds the click handler so a pooled button reused later does not keep the old action.
    /// </summary>
    public void Clear()
    {
        flagImage.sprite = null;
        nameText.text = string.Empty;
        languageCode = string.Empty;

        ButtonEvents.RemoveClickEvent(button);
    }

    public void Select()
    {
        frame.color = Color.yellow;
    }

    public void Deselect()
    {
        frame.color = Color.white;
    }
}
