/*
 * Scroller cell that shows a hero portrait for the given evolution, the level text, the star count
 * and a frame colour. Clicking the icon's Button calls onClick with this cell's HeroData.
 */
using EnhancedUI.EnhancedScroller;
using System;
using UnityEngine;
using UnityEngine.UI;

public class HeroButtonCellView : EnhancedScrollerCellView {
	public Button button;
	public HeroIcon icon;

	public void SetData(HeroData data, int level, int evolution, Color frameColor, Action<HeroData> onClick) {
		AssetsManager.SetSprite (icon.icon, data.LoadPortrait (evolution));
		icon.text.text = level.ToString();
		icon.stars.SetNumberStars (evolution);
		icon.frame.color = frameColor;
		AddClickEvent (data, onClick);
	}

	void AddClickEvent(HeroData data, Action<HeroData> onClick) {
		// These locals are captured by the click delegate, so it passes the data given to this
		// call.
		HeroData theData = data;
		Action<HeroData> clickFunc = onClick;
		Button iconButton = icon.GetComponent<Button>();
		ButtonEvents.AddClickEvent (iconButton, delegate {
			clickFunc(theData);
		});
	}
}
