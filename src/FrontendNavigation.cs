/*
 * Controls the frontend screens. It keeps a stack of shown screens for back navigation and one
 * restore point per screen tag, and it switches between frontend elements and battle elements.
 * ShowScreen hides the screen on top of the stack, shows and pushes the new one, then updates the
 * bottom buttons, back button, music and settings icons. GoBack pops the top screen and reshows
 * the one below it, or goes to backToScreen or to screens[0] instead. ShowBattle hides the
 * frontend canvas only once the battle reports it is ready, and the first Show after a Hide runs
 * notification checks across the managers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FrontendNavigation : MonoBehaviour {
	public Battle battle;
	public AchievementsManager achievements;
	public EventsManager events;
	public Inventory inventory;
	public HeroesManager heroes;
	public OnlineClient onlineClient;

	public List<GameObject> battleElements = new List<GameObject> ();
	public List<GameObject> frontendElements = new List<GameObject> ();
	public List<FrontendScreen> screens = new List<FrontendScreen> ();
	public NavigationBar bar;
	public GameObject bottomButtons;
	public GameObject background;

	public FrontendScreen entryPoint;

	Canvas canvas;
	/// <summary>
	/// The last element is the current screen. Entries can compare equal to null, for example when
	/// a Unity object is destroyed, and ConsolidateStack removes them.
	/// </summary>
	List<FrontendScreen> stack = new List<FrontendScreen>();
	List<FrontendRestorePoint> restorePoints = new List<FrontendRestorePoint>();
	/// <summary>
	/// This flag limits ProcessNotifications to the change from hidden to shown.
	/// </summary>
	bool showing = false;

	public FrontendScreen lastScreen;
	// Use this for initialization
	void Start () {
		if (entryPoint == null) {
			return;
		}
		GetCanvas ();
	}

	void GetCanvas() {
		if (canvas == null) {
			canvas = GetComponent<Canvas> ();
		}
	}

	/// <summary>
	/// Linear search that returns the first screen with a matching tag, or null when none matches.
	/// </summary>
	public FrontendScreen ScreenWithTag(string tag) {
		foreach (FrontendScreen screen in screens) {
			if (screen.restorePointTag == tag) {
				return screen;
			}
		}
		return null;
	}

	public bool CameFromScreen(string tag) {
		if (lastScreen == null) {
			return false;
		}
		if (lastScreen.restorePointTag == tag) {
			return true;
		}
		return false;
	}

	public void HideScreen(string tag) {
		FrontendScreen screen = ScreenWithTag (tag);
		if (screen == null) {
			OurLog.LogError ("Trying to hide screen with tag " + tag + " but not found!");
			return;
		}
		HideScreen (screen);
	}

	public void HideScreen(FrontendScreen screen) {
		if (screen != null) {
			screen.Hide ();
			// Only screens flagged removeFromStack leave the stack here; the others stay hidden in
			// it, so GoBack can return to them.
			if (screen.removeFromStack) {
				stack.Remove (screen);
			}
		}
	}

	public FrontendScreen ShowScreen(string tag) {
		FrontendScreen screen = ScreenWithTag (tag);
		return ShowScreen (screen);
	}

	public FrontendScreen ShowScreen(FrontendScreen screen) {
		return ShowScreen (screen, null, false, null);
	}

	public FrontendScreen ShowScreen(FrontendScreen screen, List<Action> callbacks) {
		return ShowScreen (screen, null, false, callbacks);
	}

	public FrontendScreen ShowScreen(FrontendScreen screen, FrontendTab withTab) {
		return ShowScreen (screen, withTab, false, null);
	}

	public FrontendScreen ShowScreen(FrontendScreen screen, FrontendTab withTab, List<Action> callbacks) {
		return ShowScreen (screen, withTab, false, callbacks);
	}

	public FrontendScreen ShowScreen(string tag, bool showBackButton) {
		FrontendScreen screen = ScreenWithTag (tag);
		return ShowScreen (screen, showBackButton);
	}

	public FrontendScreen ShowScreen(FrontendScreen screen, bool showBackButton) {
		return ShowScreen (screen, null, showBackButton, null);
	}

	public FrontendScreen ShowScreen(FrontendScreen screen, bool showBackButton, List<Action> callbacks) {
		return ShowScreen (screen, null, showBackButton, callbacks);
	}

	public FrontendScreen ShowScreen(FrontendScreen screen, FrontendTab withTab, bool showBackButton, List<Action> callbacks) {
		if (screen == null) {
			OurLog.LogError ("FrontendNavigation ShowScreen screen invalid");
			return null;
		}
		Show (screen);

		if (screen.restorePointTag != null && screen.restorePointTag.Length > 0) {
			AddRestorePoint (screen);
		}

		// A defaultPath is seeded only into an empty stack, beneath the new screen. Example: with
		// a defaultPath of Home and Shop and an empty stack, the stack becomes Home, Shop, then
		// the new screen, so back goes to Shop first.
		if (stack.Count == 0 && screen.defaultPath.Count > 0) {
			foreach (FrontendScreen frontendScreen in screen.defaultPath) {
				stack.Add (frontendScreen);
			}
		}

		// Caller callbacks run after the restore point and the path are set up, but before the
		// previous screen is hidden.
		if (callbacks != null) {
			foreach (Action action in callbacks) {
				action ();
			}
		}

		// The current top screen is hidden. If it is the very screen being shown, it is also
		// popped, so the push further down does not put it on the stack twice.
		if (stack.Count > 0) {
			FrontendScreen lastScreen = stack[stack.Count - 1];
			if (lastScreen != null) {
				HideScreen(lastScreen);
				if (lastScreen == screen && stack.Count > 0 && stack[stack.Count - 1] == screen) {
					stack.RemoveAt (stack.Count - 1);
				}
			}
		}

		ShowNavigation ();
		ShowOrHideBottomButtonsOnScreen (screen);
		// The back button appears when anything lies beneath the new screen or when the caller
		// asks for it.
		if (stack.Count > 0 || showBackButton) {	
			bar.ShowBackButton (!screen.bottomButtons, screen.backToScreen);
		} else {
			bar.HideBackButton ();
		}
		if (screen.shouldPlayMusic) {
			AudioManager.PlayMusic (screen.music);
		}
		screen.Show (withTab);
		stack.Add (screen);
		ShowSettingsIfShould (screen);
		// Null entries are pruned after the push.
		ConsolidateStack ();
		screen.Shown ();
		// This is recorded for CameFromScreen.
		this.lastScreen = screen;
		return screen;
	}

	public void ResetMusicVolume(FrontendScreen screen) {
		if (screen.shouldPlayMusic) {
			screen.music.volume = AudioManager.GetVolume (AudioManager.AudioType.Music);
		}
	}

	/// <summary>
	/// The stack is rebuilt as a new list rather than edited in place, keeping only non-null
	/// screens in their order.
	/// </summary>
	void ConsolidateStack() {
		List<FrontendScreen> newStack = new List<FrontendScreen>();
		foreach (FrontendScreen screen in stack) {
			if (screen != null) {
				newStack.Add (screen);
			}
		}
		stack = newStack;
	}

	/// <summary>
	/// Expects at least one screen in the stack after consolidation, because the top one is read
	/// straight away.
	/// </summary>
	public void GoBack() {
		ConsolidateStack ();
		FrontendScreen screen = stack [stack.Count - 1];
		FrontendScreen backToScreen = screen.backToScreen;
		// A screen's backToScreen takes precedence over the stack, which is cleared first.
		if (backToScreen != null) {
			ClearStackAndHideCurrent ();
			ShowScreen (backToScreen);
			return;
		}
		// With nothing beneath the current screen, navigation restarts at the first configured
		// screen with an empty stack.
		if (stack.Count <= 1) {
			screen.Hide ();
			ClearStackAndHideCurrent ();
			FrontendScreen toScreen = screens [0];
			ShowScreen (toScreen);
			return;
		}
		screen.Hide ();
		stack.Remove (screen);
		FrontendScreen lastScreen = null;
		// Walks down from the top, dropping null entries, until a screen is found or the stack is
		// empty.
		while (true) {
			if (stack.Count <= 0) {
				lastScreen = null;
				break;
			}
			lastScreen = stack [stack.Count - 1];
			if (lastScreen != null) {
				break;
			}
			stack.RemoveAt (stack.Count - 1);
		}
		if (lastScreen == null) {
			OurLog.LogError ("FrontendNavigation GoBack there was an error going back, couldn't get anything in the stack...");
			return;
		}
		// A screen named "Loading" is replaced by screens[0] both in the stack and as the target,
		// so going back never lands on it.
		if (lastScreen.name == "Loading") {
			FrontendScreen toScreen = screens [0];
			if (toScreen != null) {
				lastScreen = toScreen;
				stack [stack.Count - 1] = toScreen;
			}
		}
		screen = lastScreen;
		screen.Show ();
		ShowSettingsIfShould (screen);
		ShowOrHideBottomButtonsOnScreen (screen);
		// When only one screen remains there is nothing to go back to, so the back button is
		// hidden.
		if (stack.Count <= 1) {
			if (bar != null) {
				bar.HideBackButton ();
			}
		} else {
			bar.ShowBackButton (!screen.bottomButtons, screen.backToScreen);
		}
		screen.Shown ();
	}

	void ShowSettingsIfShould(FrontendScreen screen) {
		bar.DisplayIcons (screen.showSettings);
	}

	void ClearStackAndHideCurrent() {
		if (stack != null && stack.Count > 0) {
			FrontendScreen currentScreen = stack[stack.Count-1];
			currentScreen.Hide ();
		}
		ClearStack ();
	}

	public void ClearStack() {
		stack.Clear ();
	}

	/// <summary>
	/// Makes the given screen the only entry, that is the new root, and hides the back button.
	/// </summary>
	public void ClearStack(FrontendScreen screen) {
		stack.Clear ();
		if (screen != null) {
			stack.Add (screen);
		}
		if (bar != null) {
			bar.HideBackButton ();
		}
	}

	void HideBattleElements() {
		ToggleElements(battleElements, false);
	}

	public void ShowBattleElements() {
		ToggleElements (battleElements, true);
	}

	void ShowFrontendElements() {
		ToggleElements (frontendElements, true);
	}

	void HideFrontendElements() {
		ToggleElements (frontendElements, false);
	}

	void ToggleElements(List<GameObject> elements, bool show) {
		foreach (GameObject element in elements) {
			element.SetActive (show);
		}
	}

	public void ShowBattle() {
		ShowBattle (TimeManager.BlankSnapshot ());
	}

	public void ShowBattle(Action onReady) {
		ShowBattle (TimeManager.BlankSnapshot (), onReady, null);
	}

	public void ShowBattle(Snapshot snapshot) {
		ShowBattle (snapshot, null, null);
	}

	/// <summary>
	/// battle.Begin runs as a coroutine on the battle object. The frontend stays visible until its
	/// ready delegate fires; that delegate clears the stack, hides the current screen and the
	/// canvas, then calls onReady. onComplete is passed through to the battle unchanged.
	/// </summary>
	public void ShowBattle(Snapshot snapshot, Action onReady, Action onComplete) {
		ShowBattleElements ();
		Action readyFunc = onReady;
		if (battle != null) {
			battle.StartCoroutine(battle.Begin (snapshot, delegate {
				ClearStackAndHideCurrent ();
				HideNavigation ();
				if (readyFunc != null) {
					readyFunc();
				}
			}, onComplete));
		}
	}

	/// <summary>
	/// ShowScreen calls this every time, so any navigation hides the battle elements again.
	/// </summary>
	public void ShowNavigation() {
		GetCanvas ();
		HideBattleElements ();
		if (canvas != null) {
			canvas.enabled = true;
		}
	}

	public void HideNavigation() {
		GetCanvas ();
		HideFrontendElements ();
		if (canvas != null) {
			canvas.enabled = false;
		}
	}

	/// <summary>
	/// There is one restore point per tag. A later screen with the same tag replaces the earlier
	/// one in the existing point, and the indexed assignment stores that same object back.
	/// </summary>
	void AddRestorePoint(FrontendScreen screen) {
		FrontendRestorePoint point = GetRestorePointWithTag(screen.restorePointTag);
		if (point == null) {
			point = new FrontendRestorePoint (screen.restorePointTag, screen);
			restorePoints.Add (point);
		} else {
			point.SetScreen (screen);
			int index = restorePoints.IndexOf (point);
			restorePoints [index] = point;
		}
	}

	FrontendRestorePoint GetRestorePointWithTag(string tag) {
		for (int i = 0; i < restorePoints.Count; i++) {
			FrontendRestorePoint point = restorePoints [i];
			if (point.tag == tag) {
				return point;
			}
		}
		return null;
	}

	/// <summary>
	/// Pops screens from the top, hiding each one, up to and including the first whose name matches
	/// the restore point's screen, then shows that screen again so it ends on top. If no name
	/// matches, the whole stack is popped. Returns false, changing nothing, when no point is
	/// registered for the tag.
	/// </summary>
	public bool RestoreToPointWithTag(string tag) {
		ConsolidateStack ();
		FrontendRestorePoint point = GetRestorePointWithTag(tag);
		if (point != null) {
			for (int i=stack.Count-1; i>=0; i--) {
				FrontendScreen screen = stack [i];
				screen.Hide ();
				stack.Remove (screen);
				if (screen.name == point.screen.name) {
					break;
				}
			}
			// Non-root screens get a back button even if the stack is now empty.
			bool showBackButton = !point.screen.root; 
			ShowScreen (point.screen, showBackButton);
			return true;
		}
		return false;
	}

	public void HideBottomButtons() {
		bar.HideBottomButtons ();
	}

	public void ShowBottomButtons() {
		bar.ShowBottomButtons ();
	}

	void ShowOrHideBottomButtonsOnScreen(FrontendScreen screen) {
		if (!screen.bottomButtons) {
			HideBottomButtons ();
		} else {
			ShowBottomButtons ();
		}
	}

	/// <summary>
	/// Notifications are processed when the frontend goes from hidden to shown, except when the
	/// screen being shown is the entry point.
	/// </summary>
	public void Show(FrontendScreen currentScreen) {
		if(!showing && currentScreen != entryPoint) {
			ProcessNotifications();
		}
		gameObject.SetActive (true);
		bar.gameObject.SetActive (true);
		showing = true;
	}

	public void Hide() {
		gameObject.SetActive (false);
		showing = false;
	}

	public void ProcessNotifications() {
		achievements.SetCompletionForAll ();
		events.CheckCompletionForAll ();
		inventory.CheckFull ();
		heroes.CheckFragmentsToUnlock ();
	}

	public void ShowBackButton(Action onClick) {
		bar.ShowBackButton (false, onClick);
	}

	public void HideBackButton() {
		bar.HideBackButton ();
	}

	/// <summary>
	/// Pairs a tag with the most recently shown screen that carries it.
	/// </summary>
	public class FrontendRestorePoint {
		public FrontendRestorePoint(string newTag, 
			FrontendScreen newScreen) {
			tag = newTag;
			SetScreen (newScreen);
		}
		public string tag { get; private set; }
		public FrontendScreen screen { get; private set; }

		public void SetScreen(FrontendScreen newScreen) {
			screen = newScreen;
		}
	}
}
