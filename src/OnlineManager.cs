using System;
using System.Collections.Generic;

/// <summary>
/// Holds the types of an online PvP battle: its result as recorded and replayed, who won, and
/// from whose side it is seen.
/// </summary>
public class OnlineManager
{
	public enum BattleWinner
	{
		Invalid,
		Attacker,
		Defender,
		Draw
	}

	public enum BattleMode
	{
		Attacker,
		Defender
	}

	[Serializable]
	public class BattleResult
	{
		public string guid = string.Empty;
		public string attackerId = string.Empty;
		public string defenderId = string.Empty;
		public string attackerName = string.Empty;
		public string defenderName = string.Empty;
		public string attackerHeroes = string.Empty;
		public string defenderHeroes = string.Empty;
		public IdleNumber attackerDamage;
		public IdleNumber defenderDamage;
		public BattleWinner winner = BattleWinner.Invalid;
		public BattleMode mode = BattleMode.Attacker;
		public int seed;
		public int attackerRank;
		public DateTime time;
		public List<string> events = new List<string>();
		[NonSerialized]
		public JSONHolder entityData = new JSONHolder(null);
	}
}
