using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// One place on a map line. It holds a button made from a prefab: a mission, whose tap opens the
/// mission's info screen, or a chest, whose tap runs the given action.
/// </summary>
public class MapMissionSlot : MonoBehaviour
{
	public MapMissionButton missionButton;
	public string bossSlotTrigger = string.Empty;

	public static void SetTriggerForBossSlot(MapMissionButton button, string trigger)
	{
		if (button == null)
		{
			return;
		}
		Animator animator = button.GetComponent<Animator>();
		if (animator != null)
		{
			animator.SetTrigger(trigger);
		}
	}

	public void Init(MapMissionButton prefab, CampaignMap campaignMap, FrontendScreen nextScreen, MissionData mission, bool playable, bool showComplexElements, bool showBossEffects)
	{
		CreateButton(prefab);
		Sprite bossPortrait = null;
		if (showComplexElements && showBossEffects)
		{
			bossPortrait = campaignMap.BossIconForMission(mission);
		}
		missionButton.SetMission(mission, bossPortrait);

		Button button = missionButton.GetComponent<Button>();
		if (button == null)
		{
			return;
		}
		button.interactable = playable;
		if (!playable)
		{
			return;
		}
		ButtonEvents.AddClickEvent(button, () =>
		{
			if (campaignMap.slotClickSound != null)
			{
				campaignMap.slotClickSound.Play();
			}
			// The info screen may resume this mission's battle when one is in progress.
			MissionInfo info = nextScreen.GetComponent<MissionInfo>();
			if (info == null)
			{
				info = campaignMap.missionInfo;
			}
			info.SetMissionData(mission, campaignMap.MissionIsInProgress(mission));
			campaignMap.navigation.ShowScreen(nextScreen);
		});
	}

	public void InitChest(MapMissionButton prefab, Action onClick)
	{
		CreateButton(prefab);
		Button button = missionButton.GetComponent<Button>();
		if (button != null && onClick != null)
		{
			ButtonEvents.AddClickEvent(button, onClick);
		}
	}

	void CreateButton(MapMissionButton prefab)
	{
		RemoveButton();
		GameObject buttonObject = Pooler.Instantiate(prefab.gameObject);
		buttonObject.transform.SetParent(transform, false);
		buttonObject.transform.localPosition = Vector3.zero;
		buttonObject.transform.localScale = Vector3.one;
		buttonObject.transform.rotation = Quaternion.identity;
		missionButton = buttonObject.GetComponent<MapMissionButton>();
	}

	void RemoveButton()
	{
		if (missionButton == null)
		{
			return;
		}
		Button button = missionButton.GetComponent<Button>();
		if (button != null)
		{
			ButtonEvents.RemoveClickEvent(button);
		}
		Pooler.Destroy(missionButton.gameObject);
		missionButton = null;
	}

	public void Clear()
	{
		RemoveButton();
		bossSlotTrigger = string.Empty;
	}

	/// <summary>
	/// The animator starts over when the map is shown again, so the boss state is set once more.
	/// </summary>
	public void ResetBossAnimation()
	{
		if (!string.IsNullOrEmpty(bossSlotTrigger) && bossSlotTrigger != "BossVictory")
		{
			SetTriggerForBossSlot(missionButton, bossSlotTrigger);
		}
	}

	public void OnScreenRotation()
	{
		if (missionButton != null)
		{
			missionButton.transform.rotation = Quaternion.identity;
		}
	}
}
