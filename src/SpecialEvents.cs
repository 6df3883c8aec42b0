using UnityEngine;

/// <summary>
/// Seasonal events: while a giftable hero's season (its AvailableStart to AvailableEnd) runs, a
/// player who has not unlocked that hero gets it in the list of heroes waiting to be gifted.
/// </summary>
public class SpecialEvents : MonoBehaviour
{
	public HeroesManager heroesManager;
	public PlayerData playerData;

	public void StartEventIfShould()
	{
		foreach (HeroData hero in heroesManager.Heroes())
		{
			// Heroes without a season are left out; epoch marks no season.
			bool seasonal = hero.seasonalStart != TimeManager.Epoch() || hero.seasonalEnd != TimeManager.Epoch();
			if (!hero.giftable || !seasonal || hero.Unlocked() || !heroesManager.SeasonalHeroAvailable(hero))
			{
				continue;
			}
			playerData.AddGiftableHero(hero.id);
		}
	}
}
