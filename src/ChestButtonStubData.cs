using System;

/// <summary>
/// A mission-end chest as saved in a snapshot: which loot it holds and whether it was opened.
/// </summary>
[Serializable]
public class ChestButtonStubData
{
	public int index;
	public bool opened;
}
