/*
 * Controls a loading screen with a progress bar, a status text and a popup for errors. The showing
 * flag follows the object's enabled state, and disabling the object also stops any progress
 * coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LoadingScreen : MonoBehaviour
{
    private bool showing = false;

    void OnEnable()
    {
        showing = true;
    }

    void OnDisable()
    {
        showing = false;
        StopAllCoroutines();
    }

    public bool Showing()
    {
        return showing;
    }

    public void ShowPopup(string error, string buttonText, Action onClicked)
    {
        // Without a popup assigned, the call is logged and ignored.
        if (errorPopup == null)
        {
            OurLog.LogError("LoadingScreen ShowErrorPopup no popup to show!");
            return;
        }

        errorPopup.Show(error, buttonText, onClicked);
    }

    public void HidePopup()
    {
        if (errorPopup != null) errorPopup.Hide();
    }

    /// <summary>
    /// The bar is reset to zero of one at once on show, and again on hide so the next show starts
    /// empty.
    /// </summary>
    public void ShowProgress()
    {
        loadingBar.gameObject.SetActive(true);
        loadingBar.SetSize(0f, 1f, true);
    }

    public void HideProgress()
    {
        loadingBar.gameObject.SetActive(false);
        loadingBar.SetSize(0f, 1f, true);
    }

    public void UpdateProgress(float current, float max, bool immediate)
    {
        // Progress updates are dropped while the screen is inactive, because Unity cannot start a
        // coroutine on an inactive object.
        if (!this.gameObject.activeSelf || !showing) return;

        StartCoroutine(DoUpdateProgress(current, max, immediate));
    }

    IEnumerator DoUpdateProgress(float current, float max, bool immediate)
    {        
        loadingBar.SetSize(current, max, false);

        yield return null;
    }

    public void SetLoadingText(string newText)
    {
        loadingText.text = newText;
    }

    public SimplePopup errorPopup;
    
    public UIBar loadingBar;
    public TextMeshProUGUI loadingText;
}
