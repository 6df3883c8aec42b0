/*
 * Builds a grid of language buttons from the localisation code list each time it opens, and
 * returns them to the pool when it closes. Clicking a button saves its code as the player's
 * language preference and moves the highlight to that button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelector : MonoBehaviour
{
    public GridLayoutGroup list;
    public List<Sprite> flagSprites = new List<Sprite>();
    /// <summary>
    /// Parallel to flagSprites: the flag for a code sits at the same index in both lists.
    /// </summary>
    public List<string> flagCodes = new List<string>();

    public GameObject panelPrefab;

    public Button closeButton;

    List<LanguageButton> buttons = new List<LanguageButton>();

    public void Show()
    {
        gameObject.SetActive(true);
        foreach (string code in Localisation.languageCodes) AddButton(code);

        ButtonEvents.AddClickEvent(closeButton, Hide);
    }

    public void Hide()
    {
        ButtonEvents.RemoveClickEvent(closeButton);

        foreach (LanguageButton button in buttons)
        {
            button.Clear();
            Pooler.Destroy(button.gameObject);
        }
        buttons.Clear();
        gameObject.SetActive(false);
    }

    void AddButton(string languageCode)
    {
        GameObject newButtonObj = Pooler.Instantiate(panelPrefab);

        LanguageButton button = newButtonObj.GetComponent<LanguageButton>();
        // A pooled prefab may lack the component, so one is added and enabled before use.
        if (button == null) button = newButtonObj.AddComponent<LanguageButton>();
        button.enabled = true;

        Sprite newFlagSprite = FlagSpriteFromCode(languageCode);
        string newName = NameFromCode(languageCode);

        button.Init(languageCode, newFlagSprite, newName, () => ClickedButton(button));

        buttons.Add(button);

        // Pooled objects may keep an old scale and position, so both are reset after parenting.
        newButtonObj.transform.SetParent(list.transform);
        newButtonObj.transform.localScale = Vector3.one;

        RectTransform newButtonRect = newButtonObj.GetComponent<RectTransform>();
        newButtonRect.anchoredPosition3D = Vector3.zero;


        // Codes are compared case-insensitively, so a current code of EN highlights the button for
        // en.
        if (Localisation.currentCode.ToLower() == languageCode.ToLower())
        {
            button.Select();
        }
        else
            button.Deselect();
    }

    Sprite FlagSpriteFromCode(string languageCode)
    {
        int index = flagCodes.IndexOf(languageCode);

        // A code that is not listed, or one whose index runs past flagSprites, gives no flag
        // instead of an error.
        if (index <= -1 || index >= flagSprites.Count) return null;
        return flagSprites[index];
    }
    
    string NameFromCode(string languageCode)
    {
        // For a code such as en the key becomes LANGUAGE_NAME_EN.
        return Localisation.LocString("LANGUAGE_NAME_" + languageCode.ToUpper());
    }

    void ClickedButton(LanguageButton button)
    {
        PlayerData.SetLanguagePreference(button.languageCode);

        foreach (LanguageButton btn in buttons) btn.Deselect();
        button.Select();
    }
}
