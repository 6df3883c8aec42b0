/*
 * Tab that, when clicked, deactivates every object in hideObjects, activates showObject and then
 * runs one optional callback. Clicked is also called directly by FrontendScreen and FrontendTabs
 * to select a tab without a press.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FrontendTab : MonoBehaviour {
	public List<GameObject> hideObjects = new List<GameObject>();
	public GameObject showObject;
	public string tabId = string.Empty;

	Button button;
	/// <summary>
	/// Only one callback is held at a time; setting a new one replaces the previous.
	/// </summary>
	Action onClick;

	// Use this for initialization
	void Start () {
		GetButton ();
	}

	void GetButton() {
		if (button != null) {
			return;
		}
		button = GetComponent<Button> ();
		ButtonEvents.AddClickEvent (button, Clicked);
	}

	public void SetClickedCallback(Action callback) {
		onClick = callback;
	}

	/// <summary>
	/// The callback is cleared only if it is the same delegate, so a callback set by another caller
	/// survives.
	/// </summary>
	public void RemoveClickedCallback(Action callback) {
		if (onClick == callback) {
			onClick = null;
		}
	}

	public void Clicked() {
		for (int c=0; c<hideObjects.Count; c++) {
			GameObject hiding = hideObjects [c];
			if (hiding != null) {
				hiding.SetActive (false);
			}
		}
		if (showObject != null) {
			showObject.SetActive (true);
		}
		CallClickedCallback ();
	}

	void CallClickedCallback() {
		if (onClick != null) {
			onClick ();
		}
	}
}
