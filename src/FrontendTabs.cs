/*
 * Group of FrontendTab objects looked up by tabId. Selecting a tab triggers its Clicked and
 * records it as selectedTab, while fades go to an optional UIFader. Init re-applies whichever tab
 * is in selectedTab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FrontendTabs : MonoBehaviour {
	public List<FrontendTab> tabs = new List<FrontendTab>();
	public FrontendTab selectedTab;
	public UIFader fader;

	public void Init() {
		if (selectedTab != null) {
			SelectTab (selectedTab);
		}
	}

	/// <summary>
	/// Linear search; with duplicate ids the first match wins, and an unknown id gives null.
	/// </summary>
	public FrontendTab TabFromId(string tabId) {
		for (int i=0; i<tabs.Count; i++) {
			FrontendTab tab = tabs [i];
			if (tab.tabId == tabId) {
				return tab;
			}
		}
		return null;
	}

	public void SelectTab(string tabId) {
		FrontendTab tab = TabFromId (tabId);
		if (tab != null) {
			SelectTab (tab);
		}
	}

	/// <summary>
	/// Expects a non-null tab; the string overload already skips unknown ids before calling this.
	/// </summary>
	public void SelectTab(FrontendTab tab) {
		tab.Clicked ();
		selectedTab = tab;
	}

	public void FadeIn() {
		if (fader != null) {
			fader.FadeIn ();
		}
	}

	public void FadeOut() {
		if (fader != null) {
			fader.FadeOut ();
		}
	}

	/// <summary>
	/// Unknown tab ids are ignored without logging.
	/// </summary>
	public void SetTabClickedCallback(string tabId, Action callback) {
		FrontendTab tab = TabFromId (tabId);
		if (tab == null) {
			return;
		}
		tab.SetClickedCallback (callback);
	}

	public void RemoveTabClickedCallback(string tabId, Action callback) {
		FrontendTab tab = TabFromId (tabId);
		if (tab == null) {
			return;
		}
		tab.RemoveClickedCallback (callback);
	}
}
