/*
 * A single frontend screen. Show selects a tab, activates the object, runs the showing callbacks
 * and, if animateOn is set, schedules a bring-on animation half a second later. Hide runs the
 * hiding callbacks and plays the waiting animation before deactivating. Shown callbacks run only
 * through Shown, which FrontendNavigation calls after pushing the screen. The public fields are
 * read by FrontendNavigation to shape the stack, the back button, the bottom buttons and the
 * music.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FrontendScreen : MonoBehaviour {
	public bool root;
	public FrontendScreen backToScreen;
	public FrontendTab initialTab;
	public List<FrontendScreen> defaultPath = new List<FrontendScreen>();
	public string restorePointTag;
	public bool showSettings;
	public AudioSource music;
	public bool bottomButtons = true;
	public bool shouldPlayMusic = true;
	public bool animateOn = false;
	public RectTransform animatePanel;
	public bool removeFromStack = false;

	List<Action> showingCallbacks = new List<Action>();
	List<Action> shownCallbacks = new List<Action>();
	List<Action> hidingCallbacks = new List<Action>();

	string ANIM_OFF = "ScreenWaiting";
	string ANIM_BRING_ON = "ScreenOn";

	void Start() {
	}

	public void Show() {
		Show (initialTab);
	}

	public void Show(FrontendTab showTab) {
		if (showTab != null) {
			SelectTab (showTab);
		}
		gameObject.SetActive (true);
		RotationDetection.Instance.Force ();
		CallShowingCallbacks ();
		AnimateShowing ();
	}

	public void Hide() {
		CallHidingCallbacks ();
		StopAnimation ();
		gameObject.SetActive (false);
	}

	void SelectTab(FrontendTab tab) {
		if (tab != null) {
			tab.Clicked ();
		}
	}

	/// <summary>
	/// A duplicate delegate is ignored. If the screen is active and callNowIfActive is true, every
	/// showing callback runs again, not just the new one.
	/// </summary>
	public void AddShowingCallback(Action callback, bool callNowIfActive = true) {
		if (showingCallbacks.Contains (callback)) {
			return;
		}
		showingCallbacks.Add (callback);
		if (gameObject.activeSelf && callNowIfActive) {
			CallShowingCallbacks ();
		}
	}

	public void RemoveShowingCallback(Action callback) {
		showingCallbacks.Remove (callback);
	}

	void CallShowingCallbacks() {
		foreach (Action callback in showingCallbacks) {
			if (callback != null) {
				callback ();
			}
		}
	}

	public void AddShownCallback(Action callback, bool callNowIfActive = true) {
		if (shownCallbacks.Contains (callback)) {
			return;
		}
		shownCallbacks.Add (callback);
		if (gameObject.activeSelf && callNowIfActive) {
			CallShownCallbacks ();
		}
	}

	public void RemoveShownCallback(Action callback) {
		shownCallbacks.Remove (callback);
	}

	void CallShownCallbacks() {
		foreach (Action callback in shownCallbacks) {
			if (callback != null) {
				callback ();
			}
		}
	}

	/// <summary>
	/// If the screen is currently inactive, adding a callback runs every hiding callback
	/// immediately.
	/// </summary>
	public void AddHidingCallback(Action callback) {
		if (hidingCallbacks.Contains (callback)) {
			return;
		}
		hidingCallbacks.Add (callback);
		if (!gameObject.activeSelf) {
			CallHidingCallbacks ();
		}
	}

	void CallHidingCallbacks() {
		foreach (Action callback in hidingCallbacks) {
			if (callback != null) {
				callback ();
			}
		}
	}

	public void Shown() {
		CallShownCallbacks ();
	}

	void AnimateShowing() {
		if (!animateOn) {
			return;
		}
		// Invoke looks the method up by name, so DoAnim must keep that name.
		Invoke ("DoAnim", 0.5f);
	}

	void DoAnim() {
		if (!PlayAnim (ANIM_BRING_ON)) {
			// When no Animation can be found, animateOn is switched off so that later Shows stop
			// scheduling the animation.
			animateOn = false;
		}
	}

	void StopAnimation() {
		PlayAnim (ANIM_OFF);
	}

	/// <summary>
	/// Falls back to this object's RectTransform when animatePanel is unassigned. Returns false
	/// when there is no Animation component to play.
	/// </summary>
	bool PlayAnim(string animName) {
		if (animatePanel == null) {
			animatePanel = GetComponent<RectTransform> ();
			if (animatePanel == null) {
				return false;
			}
		}
		Animation anim = animatePanel.GetComponent<Animation> ();
		if (anim == null) {
			return false;
		}
		anim.Play (animName);
		return true;
	}

	public void SetNavigationPath(List<FrontendScreen> newPath) {
		defaultPath = newPath;
	}
}
