/// <summary>
/// A timed potion on a character; lifetime is the seconds left.
/// </summary>
public class CharacterPotion
{
	public ItemsManager.PotionType type;
	public float lifetime;
}
