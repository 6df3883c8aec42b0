/*
 * Button that, when clicked, asks the scene's FrontendNavigation to show a target screen, first
 * handing over and clearing any queued before-navigation callbacks. If requiresDoubleTap is set,
 * the second tap within one second is the one that navigates. The click handler is attached in
 * Awake through GetButton, and only when toScreen is already set. The navigation object is found
 * lazily, through a GameObject named "Frontend". Separately, Update fades this object's
 * CanvasGroup, or every group in fadeObjects, toward targetAlpha, and the padlock and notification
 * helpers pass straight through to their components.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FrontendButton : MonoBehaviour {
	public FrontendScreen toScreen;
	public List<CanvasGroup> fadeObjects = new List<CanvasGroup>();
	public FrontendTab withTab;
	public bool standalone = false;
	public bool requiresDoubleTap = false;
	public NotificationIcon notificationIcon;

	public Button button;
	public Image padlock;
	public Button padlockButton;
	public Animator padlockAnimator;
	public TextMeshProUGUI text;
	FrontendNavigation navigation;
	private CanvasGroup canvasGroup;
	/// <summary>
	/// tapCounter counts taps inside the current double-tap window, and tapTime is the seconds left
	/// before that window closes.
	/// </summary>
	int tapCounter = 0;
	float tapTime = 0f;
	bool fade = false;
	Action onFadeOut;
	float targetAlpha = 1f;
	List<Action> onBeforeNavigated = new List<Action>();

	// Use this for initialization
	void Awake () {
		GetButton ();
	}

	void Start() {
		GetNavigation ();
	}
	
	// Update is called once per frame
	void Update () {
		// When the one-second window runs out, the count is reset, so a lone tap does not carry
		// over to a later tap.
		if (tapTime > 0f) {
			tapTime -= Time.deltaTime;
			if (tapTime <= 0f) {
				ResetDoubleTap ();
			}
		}
		FadeTransition (Time.deltaTime);
	}

	public Button GetButton() {
		if (button == null) {
			button = GetComponent<Button> ();

			if (button == null) {
				return null;
			}
		}
		// With no target screen, no click handler is attached, so a toScreen assigned after Awake
		// needs another GetButton call before clicks navigate.
		if (toScreen == null) {
			return button;
		}

		ButtonEvents.AddClickEvent (button, Clicked, false);
		return button;
	}

	void GetNavigation() {
		if (navigation != null) {
			return;
		}
		GameObject frontend = GameObject.Find ("Frontend");
		if (frontend != null) {
			FrontendNavigation nav = frontend.GetComponent<FrontendNavigation> ();
			if (nav != null) {
				navigation = nav;
			}
		}
	}

	void Clicked() {
		if (toScreen == null) {
			return;
		}
		GetNavigation ();
		if (navigation == null) {
			return;
		}
		if (!DoubleTappedIfShould ()) {
			return;
		}
		// The callbacks are copied before the stored list is cleared, so the list passed to
		// ShowScreen stays intact. Each registered callback therefore runs on the next navigation
		// only.
		List<Action> actions = new List<Action> ();
		actions.AddRange (onBeforeNavigated);
		RemoveBeforeNavigatedCallbacks ();
		navigation.ShowScreen (toScreen, withTab, actions);
	}

	/// <summary>
	/// Example: the first tap sets tapCounter to 1, opens a 1 s window and returns false; a second
	/// tap inside the window reaches 2, resets the state and returns true.
	/// </summary>
	bool DoubleTappedIfShould() {
		if (!requiresDoubleTap) {
			return true;
		}

		tapCounter += 1;

		if (tapCounter >= 2) {
			ResetDoubleTap ();
			return true;
		} 

		tapTime = 1f;

		return false;
	}

	void ResetDoubleTap() {
		tapCounter = 0;
		tapTime = 0f;
	}

	/// <summary>
	/// The same delegate is never stored twice.
	/// </summary>
	public void AddBeforeNavigatedCallback(Action callback) {
		if (onBeforeNavigated.Contains (callback)) {
			return;
		}
		onBeforeNavigated.Add (callback);
	}

	public void RemoveBeforeNavigatedCallback(Action callback) {
		int index = onBeforeNavigated.IndexOf (callback);
		if (index > -1) {
			onBeforeNavigated.RemoveAt (index);
		}
	}

	public void RemoveBeforeNavigatedCallbacks() {
		onBeforeNavigated.Clear ();
	}

	void GetCanvasGroup() {
		if (canvasGroup == null) {
			canvasGroup = GetComponent<CanvasGroup> ();
		}
	}

	public void FadeOut(Action doneFunc) {
		GetCanvasGroup ();
		if (canvasGroup == null) {
			if (doneFunc != null) {
				doneFunc ();
			}
			return;
		}
		// The alpha is read from the first fade group when any exist, because FadeTransition
		// writes one shared value to all of them.
		float alpha = 1f;
		if (fadeObjects.Count <= 0) {
			alpha = canvasGroup.alpha;
		} else {
			alpha = fadeObjects [0].alpha;
		}
		// If the target is already fully transparent, the callback runs at once and no fade
		// starts.
		if (alpha <= 0f) {
			if (doneFunc != null) {
				doneFunc ();
			}
			return;
		}
		onFadeOut = doneFunc;
		// Interaction is disabled for the whole fade-out, so the button cannot be pressed while it
		// disappears.
		canvasGroup.interactable = false;
		gameObject.SetActive (true);
		targetAlpha = 0f;
		fade = true;
	}

	public void FadeIn() {
		GetCanvasGroup ();
		if (canvasGroup == null) {
			return;
		}
		canvasGroup.interactable = true;
		gameObject.SetActive (true);
		targetAlpha = 1f;
		fade = true;
	}

	void StopFading() {
		fade = false;
	}

	void FadeTransition(float deltaTime) {
		// canvasGroup is only fetched by FadeIn or FadeOut, so no fading happens until one of them
		// has run.
		if (canvasGroup == null || !fade) {
			return;
		}
		float alpha = -1f;
		if (fadeObjects.Count <= 0) {
			alpha = canvasGroup.alpha;
		} else {
			alpha = fadeObjects [0].alpha;
		}

		// The fade speed is 3 alpha units per second, so fading from 1 to 0 takes about a third of
		// a second.
		deltaTime *= 3f;

		if (targetAlpha < alpha) {
			alpha -= deltaTime;
			if( alpha <= targetAlpha ) {
				alpha = targetAlpha;
				// The done callback is only invoked when alpha reaches the target on the way down;
				// a fade-in never calls it.
				if (onFadeOut != null) {
					onFadeOut ();
				}
				StopFading ();
			}
		} else if (targetAlpha > alpha) {
			alpha += deltaTime;
			if (alpha >= targetAlpha) {
				alpha = targetAlpha;
				StopFading ();
			}
		} else {
			StopFading ();
		}

		if (fadeObjects.Count > 0) {
			foreach (CanvasGroup group in fadeObjects) {
				group.alpha = alpha;
			}
		} else {
			canvasGroup.alpha = alpha;
		}
	}

	public void ShowNotificationNumber(int number) {
		if (notificationIcon == null) {
			return;
		}
		notificationIcon.ShowNumber (number);
	}

	public void PlayUnlockAnimation() {
		PlayAnimation ("Padlock_Open");
	}

	public void PlayLockedAnimation() {
		PlayAnimation ("Padlock_Closed");
	}

	public void PlayUnlockedAnimation() {
		PlayAnimation ("Padlock_Opened");
	}

	void PlayAnimation(string animation) {
		if (padlockAnimator == null) {
			return;
		}
		padlockAnimator.Play (animation);
	}
}
