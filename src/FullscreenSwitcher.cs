/*
 * Toggles a UI element between its layout size and a quarter-turned view that fills the container,
 * each time the assigned button is clicked. Start checks the references, records the original rect
 * and registers Clicked; if any reference is missing it only logs, so the button never toggles
 * anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class FullscreenSwitcher : MonoBehaviour {
  public Button button;
  public RectTransform container;

  private RectTransform thisRect;
  private Vector2 savedSize;
  private Vector2 savedPosition;
  private Quaternion savedRotation;
  private bool fullscreen;

  //------------
  void Start() {
    if (container == null) {
      OurLog.Log("FullscreenSwitcher " + name + " has no container");
      return;
    }

    if (button == null) {
      OurLog.Log("FullscreenSwitcher " + name + " has no button");
      return;
    }

    thisRect = GetComponent<RectTransform>();
    if (thisRect == null) {
      OurLog.Log("FullscreenSwitcher " + name + " has no rect transform");
      return;
    }

    // Minimise restores these Start-time values, so layout changes made to the rect after Start
    // are not kept.
    SaveRectTransform();

    ButtonEvents.AddClickEvent(button, Clicked);
  }
  
  //------------
  void Update() {
  }
  
  //------------
  private void SaveRectTransform() {
    savedSize = thisRect.sizeDelta;
    savedPosition = thisRect.anchoredPosition;
    savedRotation = thisRect.rotation;
  }

  //------------
  private void Clicked() {
    if (fullscreen) {
      Minimise();
    }
    else {
      Maximise();
    }
  }

  //------------
  private void Minimise() {
    fullscreen = false;
    thisRect.anchoredPosition = savedPosition;
    thisRect.sizeDelta = savedSize;
    thisRect.rotation = savedRotation;
  }

  //------------
  private void Maximise() {
    fullscreen = true;

    float containerWidth = container.rect.width;
    float containerHeight = container.rect.height;

    // With a 1080 by 1920 container this gives a size of 840 by 1080 and an anchored position of
    // 0, -960; width and height trade places on screen once the rect is rotated.
    float scale = containerWidth;
    float xPosition = -(containerHeight / 2.0f);
    float yPosition = containerHeight - containerWidth;

    // Rotate
    thisRect.rotation = Quaternion.AngleAxis(90.0f, Vector3.back);
    thisRect.sizeDelta = new Vector2(yPosition, scale);
    thisRect.anchoredPosition = new Vector2(0.0f, xPosition);
  }
}
