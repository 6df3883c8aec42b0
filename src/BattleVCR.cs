using System.Collections.Generic;

/// <summary>
/// The battle's recorder and player, over BattleReplay. A recorded PvP fight becomes the events of
/// an OnlineManager.BattleResult ("skill;side;heroId;skillId" followed by the "health;..." taken
/// after it); playback lets only the recorded skills fire, in order, and applies the recorded
/// health. With nothing loaded (a PvE battle) every skill is allowed and nothing is recorded.
/// </summary>
public class BattleVCR : BattleReplay
{
	Battle battle;
	bool recording;
	List<string> skillEvents = new List<string>();

	public BattleVCR(Battle newBattle) : base(newBattle)
	{
		battle = newBattle;
	}

	public void StartRecording()
	{
		recording = true;
	}

	public bool Recording()
	{
		return recording;
	}

	public new void RecordSkill(BattleSkill skill)
	{
		base.RecordSkill(skill);
		string side = "attacker";
		if (battle.CurrentEngagement != null && battle.CurrentEngagement.CharacterIsDefender(skill.owner)) {
			side = "defender";
		}
		skillEvents.Add("skill;" + side + ";" + (string)skill.owner.data.id + ";" + skill.template.id);
	}

	public new void ClearRecord()
	{
		base.ClearRecord();
		skillEvents.Clear();
	}

	/// <summary>
	/// Playback ends with the battle, and so does a recording.
	/// </summary>
	public new void ClearPlayback()
	{
		base.ClearPlayback();
		recording = false;
	}

	public void BeginPlayback(List<string> events, bool weAreAttacker)
	{
		SetupEventsForPlayback(events, weAreAttacker);
	}

	/// <summary>
	/// False when the replay holds this skill back; otherwise health is captured before it lands.
	/// </summary>
	public bool PlaybackSkillIfShould(BattleSkill skill)
	{
		if (!ShouldAllowSkill(skill)) {
			return false;
		}
		CaptureHealth();
		return true;
	}

	public void AfterSkill(Snapshot snapshot, BattleSkill skill)
	{
		SetBattleHealth(snapshot, skill);
		IncrementPlaybackEvents();
	}

	public void FillResultWithOrderedSkills(ref OnlineManager.BattleResult result)
	{
		if (result.events == null) {
			result.events = new List<string>();
		}
		List<string> health = RecordedHealth();
		for (int i = 0; i < skillEvents.Count; i++) {
			result.events.Add(skillEvents[i]);
			if (i < health.Count) {
				result.events.Add("health;" + health[i]);
			}
		}
	}
}
