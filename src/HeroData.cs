/*
 * Holds one hero's settings and its runtime state (fragment count, unlocked, available) and syncs
 * them with PlayerData. Init wires in the managers and initialises characterData, so
 * CreateCharacterData must run before it. GetData, HaveFragments and the portrait and prefab
 * loaders rely on the references Init sets. GetData loads saved state in one of two passes chosen
 * by its flag: fragments, or unlock, evolution and rarity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HeroData : MonoBehaviour
{
	public BeardyString id;

	public BeardyString heroName;

	public string flavourText;

	public BeardyInt fragmentsRequired;

	public BeardyInt initialFragmentCount;

	public BeardyInt fragmentCount;

	public BeardyInt startingEvoLevel;

	public ItemsManager.Rarity startingRarity;

	public IdleNumber startingXP = 0f;

	public List<MelneroItemStub> startingGear = new List<MelneroItemStub>();

	public float scaling;

	public float yPosition;

	public float rotation;

	public string locationString;

	public BeardyBool unlocked = false;

	public bool justUnlocked;

	public BeardyBool available = true;

	public bool specialAvailability;

	public bool canBuySolo;

	public bool giftable;

	public Color backgroundColor = Color.red;

	public string hatchesIntoHeroId = string.Empty;

	public string hatchesFromHeroId = string.Empty;

	public CharacterData characterData;

	public PlayerData playerData;

	public HeroesManager heroesManager;

	public DateTime seasonalStart;

	public DateTime seasonalEnd;

	public ItemsManager.PotionType hatchFeedType;

	public int hatchFeedFrequencySeconds;

	private DataManager dataManager;

	public void Init(SkillsManager skillsManager, HeroesManager newHeroesManager, PlayerData newPlayerData, DataManager newDataManager)
	{
		base.name = heroName;
		playerData = newPlayerData;
		heroesManager = newHeroesManager;
		dataManager = newDataManager;
		characterData.Init(skillsManager);
	}

	/// <summary>
	/// Resets runtime state to its defaults in memory only; nothing is written to PlayerData.
	/// </summary>
	public void Clear()
	{
		fragmentCount = initialFragmentCount;
		unlocked = false;
		justUnlocked = false;
		available = true;
	}

	/// <summary>
	/// Does nothing when characterData already exists. Otherwise it takes a pooled object named id
	/// plus "_data", ensures the object has a CharacterData and parents it under this hero.
	/// </summary>
	public void CreateCharacterData()
	{
		if (!(characterData != null))
		{
			GameObject characterDataObject = Pooler.NewGameObject(id + "_data");
			characterData = characterDataObject.GetComponent<CharacterData>();
			if (characterData == null)
			{
				characterData = characterDataObject.AddComponent<CharacterData>();
			}
			characterData.enabled = true;
			characterData.transform.SetParent(base.gameObject.transform);
		}
	}

	public Sprite LoadPortrait(int evolutionLevel)
	{
		return LoadPortrait(evolutionLevel, false);
	}

	/// <summary>
	/// HeroesManager first maps the requested evolution level to the level whose model is used.
	/// </summary>
	public Sprite LoadPortrait(int evolutionLevel, bool greyscale)
	{
		int evolutionLevelOfModel = heroesManager.ModelEvolutionLevel(evolutionLevel);
		return characterData.LoadPortrait(id, evolutionLevelOfModel, greyscale, playerData);
	}

	public GameObject LoadBattlePrefab(int evolutionLevel)
	{
		int evolutionLevelOfModel = heroesManager.ModelEvolutionLevel(evolutionLevel);
		return characterData.LoadBattlePrefab(id, evolutionLevelOfModel, playerData);
	}

	public void Unlock()
	{
		unlocked = true;
	}

	public void Lock()
	{
		unlocked = false;
	}

	public bool Unlocked()
	{
		return unlocked;
	}

	/// <summary>
	/// The heroes cheat reports enough fragments whatever the count.
	/// </summary>
	public bool HaveFragments()
	{
		if (dataManager.heroesCheat)
		{
			return true;
		}
		if (fragmentCount >= fragmentsRequired)
		{
			return true;
		}
		return false;
	}

	public bool SpecialAvailability()
	{
		if (!specialAvailability)
		{
			return false;
		}
		return playerData.HeroAvailable(id);
	}

	/// <summary>
	/// With getFragments false, it unlocks the hero when PlayerData lists it as unlocked or
	/// available, or when fragmentCount is positive and reaches fragmentsRequired (e.g. 10 of 10).
	/// It also raises, never lowers, the stored evolution and rarity to the starting values. The
	/// fragment test uses the in-memory count, so it reflects saved fragments only after a
	/// getFragments pass. With getFragments true, fragmentCount becomes the larger of the initial
	/// and saved counts.
	/// </summary>
	public void GetData(bool getFragments, bool defaultAvailable)
	{
		if (!getFragments)
		{
			if (dataManager.heroesCheat)
			{
				fragmentCount = fragmentsRequired;
			}
			bool heroUnlocked = playerData.HeroUnlocked(id);
			if (playerData.HeroAvailable(id))
			{
				heroUnlocked = true;
			}
			if (heroUnlocked || (fragmentCount > 0 && fragmentCount >= fragmentsRequired))
			{
				Unlock();
				playerData.UnlockHero(id);
			}
			int storedEvolution = playerData.HeroEvolution(id);
			if (dataManager.heroPowerCheat)
			{
				// The hero power cheat overwrites the starting level with 6 before the comparison
				// below, so the stored level is raised to at least 6.
				startingEvoLevel = 6;
			}
			if (startingEvoLevel > storedEvolution)
			{
				playerData.SetHeroEvolution(id, startingEvoLevel);
			}
			ItemsManager.Rarity rarity = playerData.HeroRarity(id);
			if (startingRarity > rarity)
			{
				playerData.SetHeroRarity(id, startingRarity);
			}
		}
		if (getFragments)
		{
			fragmentCount = initialFragmentCount;
			int storedFragments = playerData.HeroFragments(id);
			if (dataManager.tokensCheat)
			{
				// The tokens cheat makes the saved count two more than required.
				storedFragments = fragmentsRequired + 2;
			}
			if (storedFragments > fragmentCount)
			{
				fragmentCount = storedFragments;
			}
		}
	}

	public void AddFragment()
	{
		AddFragment(1);
	}

	/// <summary>
	/// Persists the new total and refreshes the manager's hero count; it does not unlock the hero
	/// itself.
	/// </summary>
	public void AddFragment(int numFragments)
	{
		fragmentCount += numFragments;
		playerData.SetHeroFragments(id, fragmentCount);
		heroesManager.RefreshHeroesCount();
	}
}
