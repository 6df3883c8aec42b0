/// <summary>
/// What an offline catch-up changed: the snapshot's tallies before it, and after CalculateDiffs
/// the amounts gained since.
/// </summary>
[System.Serializable]
public class SnapshotDiff
{
	public IdleNumber xpAwarded = 0;
	public IdleNumber goldAwarded = 0;
	public int enemiesKilled;
	public int lootCount;
	public int lootSoldCount;
	public int engagementsCleared;

	public SnapshotDiff(Snapshot before)
	{
		xpAwarded = before.xpAwarded;
		goldAwarded = before.goldAwarded;
		enemiesKilled = before.enemiesKilled;
		lootCount = before.lootCount;
		lootSoldCount = before.lootSoldCount;
		engagementsCleared = before.engagementsCleared;
	}

	public void CalculateDiffs(Snapshot after)
	{
		xpAwarded = after.xpAwarded - xpAwarded;
		goldAwarded = after.goldAwarded - goldAwarded;
		enemiesKilled = after.enemiesKilled - enemiesKilled;
		lootCount = after.lootCount - lootCount;
		lootSoldCount = after.lootSoldCount - lootSoldCount;
		engagementsCleared = after.engagementsCleared - engagementsCleared;
	}
}
