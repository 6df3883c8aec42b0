/*
 * Shows a character's level-up stat gains as seven staggered floating labels, holding them back
 * while other floating numbers are still on screen. It is a plain class, so its Update has to be
 * called by its owner every frame. Gains that arrive while the character has floating numbers are
 * summed into stats and shown together once that count reaches zero.
 */
using UnityEngine;

public class LevelUpText {
  public struct LevelUpStats {
    //------------
    public IdleNumber strengthChange;
    public IdleNumber agilityChange;
    public IdleNumber intelligenceChange;

    public IdleNumber healthpointsChange;
    public IdleNumber armorChange;
    public IdleNumber resistChange;

    public IdleNumber dodgeChange;
  }

  /// <summary>
  /// True while summed gains are waiting for the character's floating numbers to clear.
  /// </summary>
  public bool statsToShow;
  private BattleCharacter battleCharacter;

  private GameObject levelUpNumbersPrefab;
  /// <summary>
  /// Gap between successive labels, giving delays from 0 seconds for Strength up to 1.8 seconds for
  /// Dodge.
  /// </summary>
  private float delay = 0.3f;
  private LevelUpStats stats;

  //------------
  public void Init(BattleCharacter battleCharacter, GameObject levelUpNumbersPrefab) {
    this.battleCharacter = battleCharacter;
    this.levelUpNumbersPrefab = levelUpNumbersPrefab;

    ClearAllStats();
    statsToShow = false;
  }

  //------------
  private void ClearAllStats() {
    stats.strengthChange = 0;
    stats.agilityChange = 0;
    stats.intelligenceChange = 0;
    stats.healthpointsChange = 0;
    stats.armorChange = 0;
    stats.resistChange = 0;
    stats.dodgeChange = 0;
  }

  //------------
  public void NewStatChanges(LevelUpStats statsToAdd) {
    // Example: Strength gains of 2 and then 3 arriving while numbers are floating are added into a
    // single Strength +5 label, shown when Update finds the count at zero.
    if (battleCharacter.FloatingNumbersSize() == 0) {
      ShowStats(statsToAdd);
    }
    else {
      AddToStats(statsToAdd);
      statsToShow = true;
    }
  }
  //------------
  private void AddToStats(LevelUpStats statsToAdd) {
    stats.strengthChange += statsToAdd.strengthChange;
    stats.agilityChange += statsToAdd.agilityChange;
    stats.intelligenceChange += statsToAdd.intelligenceChange;
    stats.healthpointsChange += statsToAdd.healthpointsChange;
    stats.armorChange += statsToAdd.armorChange;
    stats.resistChange += statsToAdd.resistChange;
    stats.dodgeChange += statsToAdd.dodgeChange;
  }

  //------------
  private void ShowStats(LevelUpStats showStats) {
    // Showing directly also clears any summed gains and the pending flag, so totals queued earlier
    // are not shown.
    statsToShow = false;

    battleCharacter.ShowFloatingNumber("Strength", showStats.strengthChange, levelUpNumbersPrefab, 0.0f);
    battleCharacter.ShowFloatingNumber("Agility", showStats.agilityChange, levelUpNumbersPrefab, delay);
    battleCharacter.ShowFloatingNumber("Intelligence", showStats.intelligenceChange, levelUpNumbersPrefab, delay * 2.0f);
    
    battleCharacter.ShowFloatingNumber("Health Points", showStats.healthpointsChange, levelUpNumbersPrefab, delay * 3.0f);
    battleCharacter.ShowFloatingNumber("Armor", showStats.armorChange, levelUpNumbersPrefab, delay * 4.0f);
    battleCharacter.ShowFloatingNumber("All Resist", showStats.resistChange, levelUpNumbersPrefab, delay * 5.0f);
    battleCharacter.ShowFloatingNumber("Dodge", showStats.dodgeChange, levelUpNumbersPrefab, delay * 6.0f);

    // Reset
    ClearAllStats();
  }

  //------------
  private void ShowStats() {
    battleCharacter.ShowFloatingNumber("Strength", stats.strengthChange, levelUpNumbersPrefab, 0.0f);
    battleCharacter.ShowFloatingNumber("Agility", stats.agilityChange, levelUpNumbersPrefab, delay);
    battleCharacter.ShowFloatingNumber("Intelligence", stats.intelligenceChange, levelUpNumbersPrefab, delay * 2.0f);

    battleCharacter.ShowFloatingNumber("Health Points", stats.healthpointsChange, levelUpNumbersPrefab, delay * 3.0f);
    battleCharacter.ShowFloatingNumber("Armor", stats.armorChange, levelUpNumbersPrefab, delay * 4.0f);
    battleCharacter.ShowFloatingNumber("All Resist", stats.resistChange, levelUpNumbersPrefab, delay * 5.0f);
    battleCharacter.ShowFloatingNumber("Dodge", stats.dodgeChange, levelUpNumbersPrefab, delay * 6.0f);

    ClearAllStats();
    statsToShow = false;
  }

  //------------
  public void Update () {
    // Polled every frame so queued gains appear as soon as the last floating number on the
    // character is gone.
    if (statsToShow && battleCharacter.FloatingNumbersSize() == 0) {
      ShowStats();
    }
  }
}
