/*
 * Shows one selectable screen resolution. Init parses a "WxH" string, shows it with its aspect
 * ratio, registers the click callback and highlights the panel if it matches the current screen
 * size. Clear resets the panel for reuse.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResolutionPanel : MonoBehaviour {
	public Image backPanel;
	public TMPro.TextMeshProUGUI text;
	public Button button;
	bool selected;
	System.Action<ResolutionPanel> onClicked;

	/// <summary>
	/// -1 marks an unparsed size; a string that does not split into two parts leaves both at -1,
	/// and a part that fails to parse becomes 0.
	/// </summary>
	int width = -1;
	int height = -1;
	
	public void Init(string resolution, string aspectRatio, System.Action<ResolutionPanel> clickedFunc) {
		string[] components = resolution.Split(new char[] { 'x' } );
		if (components.Length == 2) {
			string w = components[0];
			string h = components[1];
			int.TryParse(w, out width);
			int.TryParse(h, out height);
		}
		
		string rls = resolution + " (" + aspectRatio + ")";
		text.text = rls;
		
		onClicked = clickedFunc;
		ButtonEvents.AddClickEvent(button, Clicked);
		
		// "1920x1080" on a 1920 by 1080 screen starts selected.
		if (Screen.width == width && Screen.height == height) {
			Select();
		}
		else {
			Deselect();
		}
	}
	
	public void Clear() {
		width = -1;
		height = -1;
		onClicked = null;
		text.text = string.Empty;
		Deselect();
		ButtonEvents.RemoveClickEvent(button);
	}
	
	public void Select() {
		selected = true;
		SetBackPanelActive(selected);
	}
	
	public void Deselect() {
		selected = false;
		SetBackPanelActive(selected);
	}
	
	void SetBackPanelActive(bool active) {
		// Selection shows only through the back panel image.
		backPanel.enabled = active;		// shouldn't do this... 
	}
	
	public bool Selected() {
		return selected;
	}
	
	void Clicked() {
		if (onClicked != null) {
			onClicked(this);
		}
	}

	public void EnableButton() {
		button.interactable = true;
	}

	public void DisableButton() {
		button.interactable = false;
	}

	public int Width() {
		return width;
	}
	
	public int Height() {
		return height;
	}
}
