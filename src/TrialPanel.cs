using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

/// <summary>
/// One trial or timed mission on the TrialsTimed screen. Its header opens and closes it; open, it
/// shows the mission, when it is next open or how long it stays open, and a play button that
/// takes the mission to MissionInfo and starts it. A timer in Update re-checks the mission's window every
/// second and reports each change.
/// </summary>
public class TrialPanel : MonoBehaviour
{
	public string missionId;
	public Button buttonComponent;
	public bool opened = false;
	public GameObject content;
	public TextMeshProUGUI nameText;
	public TextMeshProUGUI timeText;
	public Button playButton;
	public MissionInfo missionInfo;
	public float transitionSeconds = 0.25f;

	int index = -1;
	bool available = false;
	float transitionTimer = 0f;
	// Seconds to the next availability check; below zero while the panel is not set up.
	float checkTimer = -1f;
	DateTime availableTime;
	DateTime unavailableTime;
	Action onAvailabilityChanged;
	MissionData mission;

	// The screen may be hidden (the main menu counts what is available), so inactive parents count.
	TrialsTimed Owner()
	{
		for (Transform t = transform; t != null; t = t.parent)
		{
			TrialsTimed owner = t.GetComponent<TrialsTimed>();
			if (owner != null)
			{
				return owner;
			}
		}
		return null;
	}

	InstancedMissionData InstancedMission()
	{
		return Owner().missions.InstancedMissionFromId(missionId);
	}

	public void Init(int newIndex, FrontendScreen screen)
	{
		index = newIndex;
		TrialsTimed owner = Owner();
		InstancedMissionData data = InstancedMission();
		int level = owner.playerData.GetMissionLevel(data.id, data.startLevel);
		mission = owner.missions.InstanceMission(data, level, owner.gameMode, data.missionNumber);
		nameText.text = mission.missionName;
		available = IsAvailable();
		UpdateTimeText();
		ButtonEvents.AddClickEvent(playButton, Play);
		checkTimer = 1f;
	}

	/// <summary>
	/// Works out the mission's window now; availableTime and unavailableTime are set with it.
	/// </summary>
	public bool IsAvailable()
	{
		TrialsTimed owner = Owner();
		InstancedMissionData data = InstancedMission();
		if (data == null)
		{
			return false;
		}
		availableTime = UnbiasedTime.Instance.Now();
		unavailableTime = availableTime;
		return owner.missions.MissionIsAvailable(owner.gameMode, data.id, data.openTimes, ref availableTime, ref unavailableTime);
	}

	/// <summary>
	/// The availability found by the last check.
	/// </summary>
	public bool Available()
	{
		return available;
	}

	public void SetAvailabilityChangedCallback(Action callback)
	{
		onAvailabilityChanged += callback;
	}

	public void RemoveAvailabilityChangedCallback(Action callback)
	{
		onAvailabilityChanged -= callback;
	}

	void CheckAvailability()
	{
		bool wasAvailable = available;
		available = IsAvailable();
		UpdateTimeText();
		if (wasAvailable != available && onAvailabilityChanged != null)
		{
			onAvailabilityChanged();
		}
	}

	public void Refresh()
	{
		CheckAvailability();
	}

	void UpdateTimeText()
	{
		DateTime now = UnbiasedTime.Instance.Now();
		double seconds = available ? (unavailableTime - now).TotalSeconds : (availableTime - now).TotalSeconds;
		timeText.text = seconds > 0 ? TimeManager.TimeStringFromSeconds(seconds) : string.Empty;
		playButton.interactable = available;
	}

	void Play()
	{
		if (!available || mission == null)
		{
			return;
		}
		missionInfo.SetMissionData(mission, false);
		missionInfo.StartMission();
	}

	public void SetOpened()
	{
		opened = true;
		transitionTimer = 0f;
		content.SetActive(true);
	}

	public void SetClosed()
	{
		opened = false;
		transitionTimer = 0f;
		content.SetActive(false);
	}

	public void Open()
	{
		SetOpened();
		transitionTimer = transitionSeconds;
	}

	/// <summary>
	/// openingIndex is the panel opening in this one's place, or -1 when none is.
	/// </summary>
	public void Close(int openingIndex)
	{
		if (!opened || openingIndex == index)
		{
			return;
		}
		SetClosed();
		transitionTimer = transitionSeconds;
	}

	public bool Transitioning()
	{
		return transitionTimer > 0;
	}

	void Update()
	{
		if (transitionTimer > 0)
		{
			transitionTimer -= Time.deltaTime;
		}
		if (checkTimer >= 0)
		{
			checkTimer -= Time.deltaTime;
			if (checkTimer < 0)
			{
				checkTimer = 1f;
				CheckAvailability();
			}
		}
	}

	public void Clear()
	{
		checkTimer = -1f;
		ButtonEvents.RemoveClickEvent(playButton);
		mission = null;
	}
}
