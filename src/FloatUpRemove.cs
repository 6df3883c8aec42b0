/*
 * Shows one floating text label over a battle character's UI, either a skill number or a stat
 * gain, then drifts it by a fixed offset and hands it back to its owner. Each Init overload fills
 * the TextMeshPro text through its matching SetNumber, then SetInitialPosition places the label
 * above the owner inside the container with some random spread. Update advances a single timer: it
 * first waits out delaySeconds with the text hidden, then moves the label linearly over
 * lifetimeSeconds. End resets all state and passes this object to the owner's DamageFloated.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FloatUpRemove : MonoBehaviour {
  public float delaySeconds;
  public float moveSpeed = 50.0f;
  public float lifetimeSeconds = 2.0f;
  public Vector2 moveDistance = new Vector2(0.0f, 50.0f);
  public Vector2 positionSpread = new Vector2(0.0f, 0.0f);
  public Vector2 initialOffset = new Vector2(0.0f, 40.0f);

  public bool alive;

  private float updateTime;

  private Vector2 initialPosition;
  private RectTransform rect;
  private RectTransform container;
  private BattleCharacter owner;

  //------------
  public bool Init(SkillTemplate skill, IdleNumber number, Color textColor, RectTransform newContainer, BattleCharacter newOwner) {
    // Returns false before owner or position are touched when there is nothing to show, so the
    // caller can discard the object.
    if (!SetNumber(skill, number, textColor)) {
      return false;
    }

    owner = newOwner;
    container = newContainer;
    alive = true;

    SetInitialPosition();

    return true;
  }

  /// <summary>
  /// Stat-gain variant: a positive delay starts the label as not alive, so Update keeps it hidden
  /// until the timer passes delaySeconds.
  /// </summary>
  public bool Init(string statType, IdleNumber statChange, RectTransform newContainer, HeroesManager heroesManager, BattleCharacter newOwner, float delay) {
    if (!SetNumber(statType, statChange, heroesManager)) {
      return false;
    }

    owner = newOwner;
    container = newContainer;

    delaySeconds = delay;
    if (delay > 0.0f) {
      alive = false;
    }
    else {
      alive = true;
    }

    SetInitialPosition();

    return true;
  }

  private bool SetNumber(SkillTemplate skill, IdleNumber number, Color textColor) {
    TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
    if (text == null) {
      return false;
    }
    
    string numberString = string.Empty;
    // A non-zero number wins; with zero, the skill's float text is shown instead, and with neither
    // the method fails so no blank label appears.
    if (number != 0.0f) {
      numberString = number.ToRoundedString();
    }
    else if (skill.floatText != string.Empty) {
      numberString = skill.floatText;
    }
    else {
      return false;
    }

    text.text = numberString;
    text.color = textColor;
    return true;
  }

  private bool SetNumber(string statType, IdleNumber statChange, HeroesManager heroesManager) {
    TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
    if (text == null) {
      return false;
    }

    Color statColour = Color.yellow;
    string statName = string.Empty;
    
    // An unknown statType keeps the yellow colour and an empty name, yet the method still returns
    // true.
    int row = heroesManager.statDataList.FindIndex(x => x.statId == statType);
    if (row >= 0) {
      statColour = heroesManager.statDataList[row].color;
      statName = heroesManager.statDataList[row].statName;
      statName = heroesManager.statDataList[row].statName + " +" + statChange.ToRoundedString();
    }

    text.color = statColour;
    text.text = statName;
    return true;
  }

  private void SetInitialPosition() {
    rect = GetComponent<RectTransform>();
    initialPosition = rect.anchoredPosition3D;

    // Use owner to get our position
    if (owner != null) {
      initialPosition = owner.TopPosition(container);
      // A zero top position is treated as no usable spot, so End runs at once and returns the
      // object to its owner before it is ever shown.
      if (initialPosition == Vector2.zero) {
        End();
        return;
      }
    }

    // Text painted every frame so we need to hide it through delay
    if (delaySeconds > 0.0f) {
      GetComponent<TextMeshProUGUI>().enabled = false;
    }

    transform.SetParent(container.transform);

    // Get some nice movement
    initialPosition += initialOffset;
    // Spread is centred on the start point: with positionSpread.x of 20 the x shift is a random
    // value between -10 and 10.
    float xSpreadHalf = positionSpread.x * 0.5f;
    initialPosition.x += RandomHelper.Range(-xSpreadHalf, xSpreadHalf);
    float ySpreadHalf = positionSpread.y * 0.5f;
    initialPosition.y += RandomHelper.Range(-ySpreadHalf, ySpreadHalf);

    rect.localScale = Vector2.one;
    rect.anchoredPosition3D = initialPosition;
  }

  void Update() {
    updateTime += Time.deltaTime;

    // Have we waited for our delay?
    if (!alive) {
      if (updateTime > delaySeconds) {
        alive = true;
      }
      else {
        return;
      }
    }

    GetComponent<TextMeshProUGUI>().enabled = true;

    // Clamping makes the last frame land exactly on moveDistance instead of overshooting on a long
    // frame.
    if (updateTime > lifetimeSeconds + delaySeconds) {
      updateTime = lifetimeSeconds + delaySeconds;
    }

    // Fraction of the lifetime elapsed after the delay, from 0 to 1: with delay 0.3, lifetime 2
    // and updateTime 1.3 it is 0.5, so the default moveDistance lifts the label 25 units.
    float redLeft = (updateTime - delaySeconds) / lifetimeSeconds;

    Vector3 position = initialPosition + (moveDistance * redLeft);

    rect.anchoredPosition3D = position;

    // Destroy
    if (updateTime >= lifetimeSeconds + delaySeconds) {
      End();
    }
  }

  //------------
  private void End() {
    alive = false;
    updateTime = 0.0f;
    initialPosition = Vector2.zero;
    rect = null;
    container = null;

    // Owner is cleared before the callback, so the component is already fully reset when the owner
    // handles the object.
    BattleCharacter localOwner = owner;
    owner = null;

    if (localOwner != null) {
      localOwner.DamageFloated(this.gameObject);
    }
  }
}
