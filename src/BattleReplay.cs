/*
 * Records a battle's skill uses and per-side hit points as strings, and replays a saved battle by
 * handing back skills in order and overwriting hero hit points from parsed health records. During
 * playback one cursor indexes both the skill list and the health list, so GetNextPlaybackSkill,
 * GetNextPlaybackHealth and IncrementPlaybackEvents move through them together. CaptureHealth must
 * come before SetBattleHealth, which compares live and recorded values to show heal or damage
 * numbers and then clears the capture. When the battle has ended, SetBattleHealth first edits the
 * recorded values so the side named in the snapshot wins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleReplay
{
  /// <summary>
  /// One hero's hit points for a playback step; hero stays null and health stays 0 when a recorded
  /// id matched no hero, and SetBattleHealth skips such entries.
  /// </summary>
  public class ReplayHealth
  {
    public BattleHero hero;
    public IdleNumber health = 0;
  }

  private Battle battle;
  /// <summary>
  /// Shared cursor into playbackSkills and playbackHealth; GetNextPlaybackSkill can move it past
  /// unusable skills, which also changes which health entry is read next.
  /// </summary>
  private int playbackEventIndex;
  private List<BattleSkill> recordedSkills = new List<BattleSkill>();
  /// <summary>
  /// One string per RecordHealth call, in the semicolon format built there.
  /// </summary>
  private List<string> recordedHealth = new List<string>();
  private List<BattleSkill> playbackSkills = new List<BattleSkill>();
  private List<List<ReplayHealth>> playbackHealth = new List<List<ReplayHealth>>();
  /// <summary>
  /// Hit points taken by CaptureHealth; SetBattleHealth compares them with the recorded values and
  /// then empties the list.
  /// </summary>
  private List<ReplayHealth> capturedHealth = new List<ReplayHealth>();

  public BattleReplay( Battle newBattle )
  {
    this.battle = newBattle;
  }

  public void RecordSkill( BattleSkill skill )
  {
    this.recordedSkills.Add( skill );
  }

  public void RecordHealth()
  {
    // Builds side;id;range;number groups, writing party members as attacker and engagement heroes
    // as defender, with each hit point value split into its range and number parts, for example
    // attacker;h1;2;5.5;defender;h2;1;30.
    string healthString = string.Empty;

    for ( int index = 0; index < battle.party.active.Count; ++index )
    {
      UICharacter character = battle.party.active[index];
      healthString += "attacker;" + character.battleHero.data.id + ";"
          + character.battleHero.battleCharacter.hitpoints.range.ToString() + ";"
          + character.battleHero.battleCharacter.hitpoints.number.ToString() + ";";
    }

    for ( int index = 0; index < battle.CurrentEngagement.heroes.Count; ++index )
    {
      BattleHero currentHero = battle.CurrentEngagement.heroes[index];
      healthString += "defender;" + currentHero.data.id + ";"
          + currentHero.battleCharacter.hitpoints.range.ToString() + ";"
          + currentHero.battleCharacter.hitpoints.number.ToString();
      // The separator goes only between defender groups, so with at least one defender the string
      // does not end with ';'.
      if ( index < battle.CurrentEngagement.heroes.Count - 1 )
      {
        healthString += ";";
      }
    }

    this.recordedHealth.Add( healthString );
  }

  public List<BattleSkill> RecordedSkills()
  {
    // Returns the live list itself, so later RecordSkill or ClearRecord calls show through it.
    return this.recordedSkills;
  }

  public List<string> RecordedHealth()
  {
    return this.recordedHealth;
  }

  /// <summary>
  /// Leaves playback state untouched; ClearPlayback resets that.
  /// </summary>
  public void ClearRecord()
  {
    this.recordedSkills.Clear();
    this.recordedHealth.Clear();
  }

  public void ClearPlayback()
  {
    this.playbackEventIndex = 0;
    this.playbackSkills.Clear();
    this.playbackHealth.Clear();
  }

  /// <summary>
  /// Parses saved event strings into the playback lists. weAreAttacker tells whether the local
  /// party was the attacking side; when false, attacker and defender labels are swapped so that
  /// "attacker" resolves to the engagement heroes.
  /// </summary>
  public void SetupEventsForPlayback( List<string> eventStrings, bool weAreAttacker )
  {
    ClearPlayback();

    var activeHeroes = new List<BattleHero>();
    foreach ( UICharacter character in battle.party.active )
    {
      activeHeroes.Add( character.battleHero );
    }

    var otherHeroes = new List<BattleHero>();
    otherHeroes.AddRange( battle.CurrentEngagement.heroes );

    foreach ( string eventString in eventStrings )
    {
      string[] split = eventString.Split( new char[] { ';' } );
      if ( split.Length < 1 )
      {
        continue;
      }
      else if ( split[0] == "health" )
      {
        // Fields after the leading tag are read four at a time: side, hero id, range, number. A
        // failed parse leaves that part at 0, since TryParse writes 0 on failure.
        int index = 1;
        var healthList = new List<ReplayHealth>();
        while ( index < split.Length )
        {
          var replayHealth = new ReplayHealth();

          List<BattleHero> heroes = null;
          BattleHero hero = null;

          string attacker = split[index++];
          string heroId = split[index++];
          IdleNumber health = 0;
          int.TryParse( split[index++], out health.range );
          double.TryParse( split[index++], out health.number );
          if ( weAreAttacker )
          {
            if ( attacker == "attacker" )
            {
              heroes = activeHeroes;
            }
            else
            {
              heroes = otherHeroes;
            }
          }
          else
          {
            if ( attacker == "attacker" )
            {
              heroes = otherHeroes;
            }
            else
            {
              heroes = activeHeroes;
            }
          }

          foreach ( BattleHero currentHero in heroes )
          {
            if ( currentHero.data.id == heroId )
            {
              hero = currentHero;
              break;
            }
          }

          // An unmatched id still adds an empty entry, so the list has one entry per recorded
          // group.
          if ( hero == null )
          {
            healthList.Add( replayHealth );
            continue;
          }

          replayHealth.health = health;
          replayHealth.hero = hero;
          healthList.Add( replayHealth );
        }

        playbackHealth.Add( healthList );
      }
      else if ( split[0] == "skill" )
      {
        // A skill event needs the tag, side, hero id and skill template id; shorter ones are
        // ignored.
        if ( split.Length < 4 )
        {
          continue;
        }

        if ( weAreAttacker == false )
        {
          // Flip attacker for defenders
          if ( split[1] == "attacker" )
          {
            split[1] = "defender";
          }
          else
          {
            split[1] = "attacker";
          }
        }

        var heroes = new List<BattleHero>();
        if ( split[1] == "attacker" )
        {
          foreach ( UICharacter character in battle.party.active )
          {
            heroes.Add( character.battleHero );
          }
        }
        else
        {
          heroes.AddRange( battle.CurrentEngagement.heroes );
        }

        // Only the first matching skill on the first hero with that id is queued; if nothing
        // matches, this event adds nothing.
        foreach ( BattleHero currentHero in heroes )
        {
          bool exit = false;
          if ( currentHero.data.id == split[2] )
          {
            foreach ( BattleSkill skill in currentHero.battleSkills )
            {
              if ( skill.template.id == split[3] )
              {
                playbackSkills.Add( skill );

                exit = true;
                break;
              }
            }
          }

          if ( exit )
          {
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Returns null once the cursor is outside the skill list. Otherwise it moves the cursor past
  /// null skills and skills whose owner is missing or dead, and that move stays. Example: with [A,
  /// B] and A's owner dead, the cursor goes from 0 to 1 and B is returned.
  /// </summary>
  public BattleSkill GetNextPlaybackSkill()
  {
    if ( this.playbackEventIndex <= -1 || this.playbackEventIndex >= this.playbackSkills.Count )
    {
      return null;
    }

    // If the owner (hero) of the skill is dead, we need to skip that skill completely
    var skill = this.playbackSkills[playbackEventIndex];
    while ( skill == null || skill.owner == null || skill.owner.IsDead() )
    {
      this.playbackEventIndex++;
      if ( this.playbackEventIndex >= this.playbackSkills.Count )
      {
        skill = null;
        break;
      }

      skill = this.playbackSkills[this.playbackEventIndex];
    }

    return skill;
  }

  /// <summary>
  /// Reads the health list at the skill cursor without moving it; null when the cursor is beyond
  /// the health list.
  /// </summary>
  public List<ReplayHealth> GetNextPlaybackHealth()
  {
    if ( this.playbackEventIndex <= -1 || this.playbackEventIndex >= this.playbackHealth.Count )
    {
      return null;
    }

    var value = this.playbackHealth[this.playbackEventIndex];

    return value;
  }

  /// <summary>
  /// Stops at playbackSkills.Count, so extra calls after the last skill leave the cursor there and
  /// GetNextPlaybackSkill keeps returning null.
  /// </summary>
  public void IncrementPlaybackEvents()
  {
    if ( this.playbackEventIndex >= this.playbackSkills.Count )
    {
      return;
    }

    this.playbackEventIndex++;
  }

  /// <summary>
  /// With no playback skills every skill passes. Otherwise only the skill at the cursor passes, or
  /// any skill once playback has run out; the check itself can advance the cursor past dead owners.
  /// </summary>
  public bool ShouldAllowSkill( BattleSkill skill )
  {
    if ( this.playbackSkills.Count <= 0 )
    {
      return true;
    }

    var nextSkill = GetNextPlaybackSkill();
    if ( nextSkill == skill || nextSkill == null )
    {
      return true;
    }

    return false;
  }

  /// <summary>
  /// Covers both the party and the engagement heroes, replacing any earlier capture.
  /// </summary>
  public void CaptureHealth()
  {
    capturedHealth.Clear();

    foreach ( UICharacter character in battle.party.active )
    {
      ReplayHealth replay = new ReplayHealth();
      replay.hero = character.battleHero;
      replay.health = character.battleHero.battleCharacter.hitpoints;

      capturedHealth.Add( replay );
    }

    foreach ( BattleHero character in battle.CurrentEngagement.heroes )
    {
      ReplayHealth replay = new ReplayHealth();
      replay.hero = character;
      replay.health = character.battleCharacter.hitpoints;

      capturedHealth.Add( replay );
    }
  }

  /// <summary>
  /// Does nothing while no health is queued at the cursor. After the battle has ended it first
  /// edits the queued values so the snapshot's winner wins, then applies every entry that has a
  /// hero.
  /// </summary>
  public void SetBattleHealth( Snapshot snapshot, BattleSkill currentSkill )
  {
    if ( this.playbackHealth.Count <= 0 )
    {
      return;
    }

    var next = GetNextPlaybackHealth();
    if ( next == null || next.Count <= 0 )
    {
      return;
    }

    if ( this.battle.InProgress == false )
    {
      // Make sure the correct side wins
      if ( snapshot.winner == OnlineManager.BattleWinner.Attacker )
      {
        ForceAttackerWin( next );
      }
      else if ( snapshot.winner == OnlineManager.BattleWinner.Defender )
      {
        ForceDefenderWin( next );
      }
    }

    foreach ( ReplayHealth health in next )
    {
      if ( health.hero == null || health.hero.battleCharacter == null )
        continue;

      var hp = health.health;
      var hero = health.hero;

      // A positive value revives a dead hero before setting hit points; an engagement hero is
      // revived directly and reported to the engagement, any other through its UICharacter in the
      // party.
      if ( hp > 0 )
      {
        if ( hero.battleCharacter.IsDead() )
        {
          var inBattle = battle.InProgress;

          if ( this.battle.CurrentEngagement.heroes.Contains( hero ) )
          {
            hero.HealAndRevive( inBattle, false );
            this.battle.CurrentEngagement.HeroRevived( hero );
          }
          else
          {
            foreach ( UICharacter character in battle.party.active )
            {
              if ( character.battleHero == hero )
              {
                character.HealAndRevive( inBattle, false );
                break;
              }
            }
          }
        }

        hero.battleCharacter.SetHitPoints( hp, true );
      }
      else
      {
        // Zero or less sets the hit points and then kills the hero if setting them did not
        // already.
        hero.battleCharacter.SetHitPoints( hp, true );

        if ( hero.battleCharacter.IsDead() == false )
        {
          hero.battleCharacter.Die();
        }
      }

      // Now that we have actually set the health (instead of updating a value), we need to trigger the health
      // change for the UI (numbers).
      foreach ( ReplayHealth replay in capturedHealth )
      {
        if ( replay.hero == hero )
        {
          // delta is captured minus recorded: captured 100 and recorded 70 give 30, shown as
          // damage; a negative delta shows as healing and zero shows nothing, so currentSkill is
          // read only when delta is not zero.
          var delta = replay.health - health.health;
          if ( delta < 0 )
          {
            hero.battleCharacter.ShowHealNumbers( currentSkill.template, delta );
          }
          else if ( delta > 0 )
          {
            hero.battleCharacter.ShowDamageNumbers( currentSkill.template, delta );
          }
        }
      }
    }

    capturedHealth.Clear(); // Reset captured health
  }

  /// <summary>
  /// Sorts entries by live hit points, not recorded ones: living heroes in the current engagement
  /// go into attackers, other living heroes into defenders.
  /// </summary>
  private void ForceDefenderWin( List<ReplayHealth> current )
  {
    // Get heroes that are still standing
    var attackers = new List<ReplayHealth>();
    var defenders = new List<ReplayHealth>();
    foreach ( ReplayHealth replay in current )
    {
      var currentHero = replay.hero;
      if ( currentHero == null )
        continue;
      if ( battle.CurrentEngagement.heroes.Contains( currentHero ) )
      {
        if ( currentHero.battleCharacter.hitpoints > 0 )
        {
          attackers.Add( replay );
        }
      }
      else
      {
        if ( currentHero.battleCharacter.hitpoints > 0 )
        {
          defenders.Add( replay );
        }
      }
    }

    // Make sure we have at least one standing defender
    if ( defenders.Count > 0 )
    {
      // When damage to defenders exceeds damage to attackers, the gap plus a random term from
      // RandomHelper.Range is taken from every entry in defenders, floored at zero, and added to
      // damageDealtToAttackers. Example: 500 against 300 with a random term of 5 gives a swing of
      // 205, so a recorded 250 becomes 45 and 150 becomes 0.
      IdleNumber defenderDamage = battle.DamageDealtToDefenders();
      IdleNumber attackerDamage = battle.DamageDealtToAttackers();
      if ( defenderDamage > attackerDamage )
      {
        // Make sure the defenders have done more damage
        IdleNumber requiredSwing = defenderDamage - attackerDamage;
        requiredSwing += RandomHelper.Range( defenders.Count, 10f );

        foreach ( ReplayHealth defender in defenders )
        {
          defender.health -= requiredSwing;
          if ( defender.health < 0 )
          {
            defender.health = 0;
          }
        }

        battle.damageDealtToAttackers += requiredSwing;
      }
    }

    // If no engagement hero is alive, the first entry for an engagement hero is set to 1 hit
    // point, which SetBattleHealth then applies and so revives it.
    if ( attackers.Count == 0 )
    {
      // Revive normal hero
      foreach ( var replay in current )
      {
        var hero = replay.hero;
        if ( battle.CurrentEngagement.heroes.Contains( hero ) )
        {
          replay.health = 1; // 1 Hp
          break;
        }
      }
    }
  }

  /// <summary>
  /// Same sorting as ForceDefenderWin; the swing is taken from living engagement heroes when damage
  /// to attackers exceeds damage to defenders, and is added to damageDealtToDefenders.
  /// </summary>
  private void ForceAttackerWin( List<ReplayHealth> current )
  {
    // Get heroes that are still standing
    var attackers = new List<ReplayHealth>();
    var defenders = new List<ReplayHealth>();
    foreach ( ReplayHealth replay in current )
    {
      var currentHero = replay.hero;
      if ( currentHero == null )
        continue;
      if ( battle.CurrentEngagement.heroes.Contains( currentHero ) )
      {
        if ( currentHero.battleCharacter.hitpoints > 0 )
        {
          attackers.Add( replay );
        }
      }
      else
      {
        if ( currentHero.battleCharacter.hitpoints > 0 )
        {
          defenders.Add( replay );
        }
      }
    }

    // Make sure we have at least one standing attacker
    if ( attackers.Count > 0 )
    {
      IdleNumber defenderDamage = battle.DamageDealtToDefenders();
      IdleNumber attackerDamage = battle.DamageDealtToAttackers();
      if ( attackerDamage > defenderDamage )
      {
        // Make sure the attacker have done more damage
        IdleNumber requiredSwing = attackerDamage - defenderDamage;
        requiredSwing += RandomHelper.Range( attackers.Count, 10f );

        foreach ( ReplayHealth attacker in attackers )
        {
          attacker.health -= requiredSwing;
          if ( attacker.health < 0 )
          {
            attacker.health = 0;
          }
        }

        battle.damageDealtToDefenders += requiredSwing;
      }
    }

    // If no hero outside the engagement is alive, the first entry with a hero outside the
    // engagement gets 1 hit point.
    if ( defenders.Count == 0 )
    {
      // Revive normal hero
      foreach ( var replay in current )
      {
        var hero = replay.hero;
        if ( hero != null && battle.CurrentEngagement.heroes.Contains( hero ) == false )
        {
          replay.health = 1; // 1 Hp
          break;
        }
      }
    }
  }
}
