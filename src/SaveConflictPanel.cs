/*
 * Shows this device's offline save and the cloud copy held in saveManager.conflictData side by
 * side and resolves the conflict with the player's pick. ShowIfShould either completes at once or
 * wires both buttons and shows the panel; each handler clears conflictData, applies the choice,
 * then Complete hides the panel, unhooks the buttons and runs the stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Shown when the cloud holds an offline save this device didn't make or take: it sets the two side by
/// side and the player keeps one. Keeping this device's uploads it; taking the cloud's loads it.
/// </summary>
public class SaveConflictPanel : MonoBehaviour
{
	public SaveManager saveManager;
	public PlayerData playerData;
	public DataManager dataManager;
	public TextMeshProUGUI localText;
	public TextMeshProUGUI remoteText;
	public Button useLocalButton;
	public Button useRemoteButton;

	private bool didUseRemoteData;
	private Action onComplete;

	public bool ShowIfShould(Action completeFunc)
	{
		didUseRemoteData = false;
		// With no conflict the callback runs synchronously and false is returned, so the caller
		// continues without waiting for a click.
		if (saveManager.conflictData == null)
		{
			if (completeFunc != null)
				completeFunc();
			return false;
		}

		onComplete = completeFunc;
		localText.text = Summary(playerData.GetSaveData(PlayerData.DataMode.Offline));
		remoteText.text = Summary(saveManager.conflictData);
		ButtonEvents.AddClickEvent(useLocalButton, UseLocal);
		ButtonEvents.AddClickEvent(useRemoteButton, UseRemote);
		gameObject.SetActive(true);
		return true;
	}

	public void Hide()
	{
		ButtonEvents.RemoveClickEvent(useLocalButton);
		ButtonEvents.RemoveClickEvent(useRemoteButton);
		gameObject.SetActive(false);
	}

	public bool DidUseRemoteData()
	{
		return didUseRemoteData;
	}

	void UseLocal()
	{
		saveManager.conflictData = null;
		SaveManager.MarkAllDataSegmentsDirty(playerData.GetSaveData(PlayerData.DataMode.Offline));
		saveManager.UpdateRemoteData(PlayerData.DataMode.Offline, null, null, null);
		Complete();
	}

	void UseRemote()
	{
		// The cloud save's stamp is recorded first, so the next download matches it and doesn't
		// raise the same conflict again.
		saveManager.RecordCloudSave(saveManager.conflictData);
		playerData.SetOfflineData(saveManager.conflictData);
		saveManager.conflictData = null;
		dataManager.InitDataAfterLoading(true);
		dataManager.Save();
		didUseRemoteData = true;
		Complete();
	}

	void Complete()
	{
		Hide();
		if (onComplete != null)
			onComplete();
	}

	string Summary(PlayerSaveData saveData)
	{
		return PlayerData.GetPlayerName(saveData) + "\n"
			+ Localisation.LocString("HEROES") + ": " + PlayerData.GetHeroesData(saveData).FindAll(hero => hero.unlocked).Count + "\n"
			+ Localisation.LocString("Gold") + ": " + PlayerData.GetGold(saveData).ToRoundedString();
	}
}
