/*
 * Builds and drives one scrolling campaign map: it lays out a generated line of slots, places
 * mission buttons and crusade chests on evenly spaced slots, and animates the map between off-top,
 * on and off-bottom positions. InitWithCampaign is the usual entry point: it clears the previous
 * map, calls InitSlots to fill the slots, then has the scenery avoid the shown slots and follow
 * the hidden ones. A timed input blocker, counted down in Update, covers both scroll transitions
 * and the staggered reveal of map pieces, and can run a callback when it expires. Init must run
 * first, because it fetches the Animation component that every position change plays on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class MapScroll : MonoBehaviour
{
	/// <summary>
	/// Invalid makes PlayAnimationForPosition play nothing; Top and Bottom are the off-screen
	/// resting places and On is the visible one.
	/// </summary>
	public enum ScrollPosition
	{
		Invalid,
		Top,
		On,
		Bottom,
	}
	public CampaignMap campaignMap;
	public Crusade crusade;
	public TutorialManager tutorialManager;
	public MapLine line;
	public MapScenery scenery;
	public GameObject slotsContainer;
	public GameObject inputBlocker;
	/// <summary>
	/// Length of the input block during a scroll transition; when it runs out, a map that has
	/// scrolled off is hidden.
	/// </summary>
	public float transitonBlockTimeSeconds = 0.4f;
	/// <summary>
	/// Minimum number of line segments; InitSlots also gives each map piece an eighth of this
	/// value, using integer division.
	/// </summary>
	public int defaultNumLineSegments = 32;

	/// <summary>
	/// Slots taken from the generated line, in line order; InitSlots picks a spread-out subset to
	/// show and deactivates the rest.
	/// </summary>
	public List<MapMissionSlot> slots = new List<MapMissionSlot>();
	Animation animationComponent;
	
	public ScrollPosition scrollPosition;
	/// <summary>
	/// Seconds left on the current input block; Update counts it down only while it is positive.
	/// </summary>
	float inputBlockTimer;

	/// <summary>
	/// Set by AddInputBlocker and run once when the timer expires; RemoveInputBlocker zeroes the
	/// timer, so a removed block never runs it.
	/// </summary>
	Action onScrolled;
	/// <summary>
	/// True while a timed block from AddInputBlocker is active; RemoveInputBlockerAfterSeconds
	/// checks it so it does not hide a blocker that is still timed.
	/// </summary>
	bool inputBlocked;

	public CampaignData campaign;

	/// <summary>
	/// Snaps to the given position without a transition and hides the map unless it is On; must run
	/// before AnimatePosition, which plays on the component fetched here.
	/// </summary>
	public void Init (ScrollPosition newPosition)
	{
		animationComponent = GetComponent<Animation>();
		SetPosition(newPosition);
		if (scrollPosition != ScrollPosition.On)
		{
			Hide();
		}
	}

	protected void Update ()
	{
		// The callback runs on the frame the timer crosses zero, before the blocker is removed.
		if (inputBlockTimer > 0)
		{
			inputBlockTimer -= Time.deltaTime;
			if (inputBlockTimer <= 0)
			{
				if (onScrolled != null)
				{
					onScrolled();
				}
				RemoveInputBlocker();
			}
		}
	}
	
	public void Clear ()
	{
		Clear(true);
	}

	/// <summary>
	/// Empties the line and slots; with resetVisuals false the scenery is kept, so InitWithCampaign
	/// can reuse it for a new campaign.
	/// </summary>
	public void Clear (bool resetVisuals)
	{
		line.Clear();
		if (resetVisuals)
		{
			scenery.Clear();
		}
		RemoveInputBlocker();
		ClearSlots();
	}
	
	/// <summary>
	/// Also forgets the campaign, so the next InitWithCampaign with a non-null campaign does not
	/// take its same-campaign early return.
	/// </summary>
	public void FullClear ()
	{
		Clear();
		campaign = null;
	}
	
	/// <summary>
	/// Returns each slot to the pool after hiding and unregistering its tutorial pointer; null
	/// entries are skipped, and the list is emptied at the end.
	/// </summary>
	void ClearSlots ()
	{
		foreach(MapMissionSlot slot in slots)
		{
			if ( slot == null ) continue;
			if( slot.missionButton != null && slot.missionButton.tutorialPointer != null )
			{
				slot.missionButton.tutorialPointer.gameObject.SetActive(false);
				tutorialManager.RemovePointer(slot.missionButton.tutorialPointer);
			}
			
			slot.Clear();
			Pooler.Destroy(slot.gameObject);
		}
		
		slots.Clear();
	}

	public void Hide ()
	{
		gameObject.SetActive(false);
	}

	public void Show ()
	{
		gameObject.SetActive(true);
	}

	public void SetPosition (ScrollPosition newPosition)
	{
		scrollPosition = newPosition;
		PlayAnimationForPosition();
	}

	/// <summary>
	/// Only On to Top, On to Bottom, Top to On and Bottom to On have animations; any other pair,
	/// including the same position twice, returns without changing scrollPosition.
	/// </summary>
	public void AnimatePosition (ScrollPosition newPosition)
	{
		string animation = string.Empty;
		// special animations between on and off positions
		if (scrollPosition == ScrollPosition.On)
		{
			if (newPosition == ScrollPosition.Top)
			{
				animation = "OnToTop";
			}
			else if (newPosition == ScrollPosition.Bottom)
			{
				animation = "OnToBottom";
			}
		}
		else if (scrollPosition == ScrollPosition.Top)
		{
			if (newPosition == ScrollPosition.On)
			{
				animation = "TopToOn";
			}
		}
		else if (scrollPosition == ScrollPosition.Bottom)
		{
			if (newPosition == ScrollPosition.On)
			{
				animation = "BottomToOn";
			}
		}
		
		if (animation == string.Empty)
		{
			return;
		}

		// Shown first so a map coming on from Top or Bottom is visible while it animates in.
		Show();
		
		scrollPosition = newPosition;
		animationComponent.Play(animation);
		
		// This local shadows the field; AddInputBlocker stores it, so a map leaving the screen is
		// hidden once transitonBlockTimeSeconds pass, while a map arriving keeps no callback.
		Action onScrolled = null;
		if (scrollPosition != ScrollPosition.On)
		{
			onScrolled = Hide;
		}
		AddInputBlocker(transitonBlockTimeSeconds, onScrolled);
	}

	/// <summary>
	/// Lays out one campaign's slots: builds the line, picks slots for missions and chests, sets
	/// each slot's button state, and schedules the reveal when animateOn is set. With
	/// showMissionOnly set, only that mission's slot is shown and then scrolled to. A null campaign
	/// leaves everything untouched.
	/// </summary>
	public void InitSlots (CampaignData campaign, MissionData showMissionOnly, bool animateOn, bool showComplexElements)
	{
		if (campaign == null)
		{
			return;
		}
		
		List<MissionData> missions = campaign.missions;
		int seed = campaign.seed;
		Theme sceneTheme = campaign.sceneTheme;
		
		ClearSlots();
		
		line.Clear();
		int numMapPieces = missions.Count;
		bool includeChests = false;
		// Crusades insert a chest after every chestsStep pieces, so chest slots are added to the
		// piece count before the slots are spread.
		if (campaign.mode == MissionsManager.Modes.Crusade)
		{
			includeChests = true;
			float numChestsFloat = numMapPieces / crusade.chestsStep;
			int numChests = (int) numChestsFloat;
			// A whole quotient is used as is; one with a fractional part is truncated and then
			// lowered by one.
			if ((numChestsFloat - (float)numChests) > 0f)
			{
				numChests -= 1; 
			}
			numMapPieces += numChests;
			SetNumChests(numChests);
		}
		
		int numLineSegments = defaultNumLineSegments;
		// Integer division happens before the multiply: with the default of 32, each piece gets 4
		// segments, so 10 pieces make 40, and fewer than 8 pieces fall back to 32.
		numLineSegments = numLineSegments/8 * numMapPieces;
		if (numLineSegments < defaultNumLineSegments)
		{
			numLineSegments = defaultNumLineSegments;
		}
		
		List<RectTransform> rects = line.CreateLine(seed, numLineSegments, sceneTheme, animateOn, showComplexElements);
		foreach(RectTransform rect in rects)
		{
			// worldPositionStays true keeps each slot where the line placed it while moving it
			// under slotsContainer.
			rect.transform.SetParent(slotsContainer.transform, true);
			
			// Pooled objects may already carry a MapMissionSlot, so one is added only when it is
			// missing.
			MapMissionSlot newSlot = rect.gameObject.GetComponent<MapMissionSlot>();
			if (newSlot == null)
			{
				newSlot = rect.gameObject.AddComponent<MapMissionSlot>();
			}
			newSlot.enabled = true;
			newSlot.name = this.name + "_Slot" + slots.Count;
			slots.Add(newSlot);
		}

		int numPossibleSlots = slots.Count;
		// Spreads the pieces from the first slot to the last: 40 slots and 10 pieces give a step
		// of about 4.44 and indices 0, 4, 8, 13, 17, 22, 26, 31, 35, then 39 forced for the last
		// piece. With a single piece the step is infinite, but that piece is also the last one, so
		// it takes index numPossibleSlots - 1 before the cast.
		float step = ((float)numPossibleSlots) / (numMapPieces - 1);
		List<MapMissionSlot> slotsToDisplay = new List<MapMissionSlot>();
		// add any missions
		float fslotIndex = 0;
		for (int i = 0; i < numMapPieces; i++)
		{
			if (i == numMapPieces-1)
			{
				fslotIndex = numPossibleSlots - 1;
			}
			int slotIndex = (int)fslotIndex;
			MapMissionSlot nextSlot = slots[slotIndex];
			slotsToDisplay.Add(nextSlot);
			fslotIndex += step;
		}
		
		// deactivate all slots
		for (int i = 0; i < slots.Count; i++)
		{
			MapMissionSlot nextSlot = slots[i];
			nextSlot.gameObject.SetActive(false);
		}

		float delay = 0;
		float step2 = 0;
		float delay2 = 0;
		float delay3 = 0;
		// Pieces appear one per step2, spread across the line's draw time and starting half a
		// second after its start delay; a boss waits an extra step, and its particles wait an
		// extra 1.5 seconds. The input block covers the start delay, the full line and one more
		// step.
		if (animateOn)
		{
			delay = line.animateStartDelaySeconds + 0.5f;
			step2 = line.animateLengthSeconds / slotsToDisplay.Count;
			delay2 = step2 * 1f;
			delay3 = 1.5f;

			AddInputBlocker(delay + line.animateLengthSeconds + delay2, null);
		}
		else
		{
			RemoveInputBlocker();
		}
		
		// sameCount counts pieces since the last chest; chestIndex and missionIndex advance
		// separately because a chest uses a slot but no mission.
		MapMissionSlot missionSpecifiedSlot = null;
		int sameCount = 0;
		int chestIndex = 0;
		int missionIndex = 0;
		bool isJustCompleted = false;
		Button missionToForceNextButton = null;

		bool shouldHandleBossVictory = false;
		
		for (int i = 0; i < slotsToDisplay.Count; i++)
		{
			MapMissionSlot nextSlot = slotsToDisplay[i];
			
			// A chest replaces this piece once chestsStep pieces have passed since the previous
			// chest; with showComplexElements false it still uses the slot and a chest index but
			// stays hidden.
			if (includeChests == true && sameCount >= crusade.chestsStep)
			{
				sameCount = 0;
				
				
				// Show chest pieces
				if (showComplexElements == true)
				{
					MapMissionButton availablePrefab = campaignMap.prefabChestAvailable;
					MapMissionButton unavailablePrefab = campaignMap.prefabChestUnavailable;
					MapMissionButton openedChest = campaignMap.prefabChestOpened;
					
					// The final piece of the map gets the big chest prefabs.
					if (i == slotsToDisplay.Count-1)
					{
						availablePrefab = campaignMap.prefabChestBigAvailable;
						unavailablePrefab = campaignMap.prefabChestBigUnavailable;
						openedChest = campaignMap.prefabChestBigOpened;
					}
					
					MapMissionButton chestPrefab = unavailablePrefab;
					bool canOpen = false;

					// isJustCompleted still holds the value from the mission before this chest, so
					// a chest can be opened only right after a completed mission; otherwise it
					// shows as opened or unavailable.
					if (isJustCompleted && ChestAvailable(chestIndex))
					{
						chestPrefab = availablePrefab;
						canOpen = true;
					}
					else if (ChestOpened(chestIndex))
					{
						chestPrefab = openedChest;
					}
					
					nextSlot.gameObject.SetActive(true);
					
					// chestIndex keeps changing after this iteration, so its current value is
					// copied for the click callback.
					MapMissionSlot theSlot = nextSlot;
					int theChest = chestIndex;
					nextSlot.InitChest(chestPrefab, ()=>
					{
						// The cheat lets any chest be claimed, even one drawn as unavailable or
						// opened.
						if (canOpen || DataManager.Instance.missionsCheat)
						{
							ClaimChest(theSlot, openedChest, theChest);
						}
					});
					
					if (animateOn)
					{
						MapPiece mapPiece = nextSlot.gameObject.GetComponent<MapPiece>();
						if (mapPiece == null)
						{
							mapPiece = nextSlot.gameObject.AddComponent<MapPiece>();
						}
						mapPiece.enabled = true;
						mapPiece.DisplayDelay(delay);
						delay += step2;
					}
				}
				
				chestIndex++;
				continue;
			}
				
			// Reset for each mission; set again below when this mission is perfected or completed,
			// when a boss has max stars, or for every mission under the cheat.
			isJustCompleted = false;
			if (campaignMap.dataManager.missionsCheat == true)
			{
				isJustCompleted = true;
			}
			MissionData mission = missions[missionIndex];
			// Other missions still advance both counters, so chest placement matches the full map
			// while their slots stay hidden.
			if (showMissionOnly != null)
			{
				if (mission != showMissionOnly)
				{
					sameCount++; // increment both counters because we are inserting chests that are not in the past missions list
					missionIndex++;
					continue;
				}
				
				missionSpecifiedSlot = nextSlot;
			}
			
			bool missionIsPlayable = campaignMap.missions.MissionIsPlayable(mission);
			bool isRungOfLadder = false;
			bool missionIsPartiallyCompleted = false;
			bool isBoss = false;
			bool showBossEffects = false;
			
			// While a battle of this mode is running, only the mission in progress is playable,
			// and it is drawn as the current rung with swords.
			if (campaignMap.BattleIsInProgress(mission.mode))
			{
				if (campaignMap.MissionIsInProgress(mission))
				{
					missionIsPlayable = true;
					isRungOfLadder = true;
				}
				else
				{
					missionIsPlayable = false;
				}
			}
			
			// The last mission counts as the boss even when it is not flagged as one.
			if(missionIndex == missions.Count-1 || mission.IsBossMission())
			{
				isBoss = true;
			}

			bool isNextMission = false;
			MapMissionButton rungOfLadderPrefab = null;
			if (isBoss)
			{
				// it's the boss battle
				rungOfLadderPrefab = campaignMap.prefabBoss;

				if (mission.stateStars == MissionsManager.MaxStarsPerMission)
				{
					isJustCompleted = true;
				}

				// In Campaign mode, BossVictory is used only while the next campaign's map is
				// unviewed; other modes always show the boss as complete.
				if (mission.stateCompleted == true)
				{
					if (mission.mode == MissionsManager.Modes.Campaign)
					{
						bool hasViewed = mission.playerData.ViewedMap(mission.campaignNumber + 1);

						if (hasViewed)
						{
							nextSlot.bossSlotTrigger = "BossComplete";
						}
						else
						{
							nextSlot.bossSlotTrigger = "BossVictory";
						}
					}
					else
					{
						nextSlot.bossSlotTrigger = "BossComplete";
					}
					isJustCompleted = true;
				}
				else if (campaignMap.MissionIsNext(mission, missions) == true)
				{
					nextSlot.bossSlotTrigger = "BossNext";
					missionIsPartiallyCompleted = true;
					isNextMission = true;
				}
				else
				{
					nextSlot.bossSlotTrigger = "BossUnavailable";
					missionIsPartiallyCompleted = true;
				}

				// The relic shows only on a boss that is next or unavailable, and only while the
				// campaign has relics left.
				if (missionIsPartiallyCompleted && campaign.relicsCount <= 0)
				{
					missionIsPartiallyCompleted = false;
				}
				
				showBossEffects = true;
			}
			else if (mission.stateStars == MissionsManager.MaxStarsPerMission)
			{
				// its a perfect
				rungOfLadderPrefab = campaignMap.prefabPerfect;
				isJustCompleted = true;
			}
			else if (mission.stateCompleted == true)
			{
				// the battle is completed, but not with three stars
				if (mission.mode == MissionsManager.Modes.Elite)
				{
					rungOfLadderPrefab = campaignMap.prefabPerfect;
				}
				else
				{
					rungOfLadderPrefab = campaignMap.prefabCompleted;
				}
				isJustCompleted = true;
			}
			else if (campaignMap.MissionIsNext(mission, missions) == true)
			{
				rungOfLadderPrefab = campaignMap.prefabNext;
				isNextMission = true;
			}
			else if (isRungOfLadder)
			{
				rungOfLadderPrefab = campaignMap.prefabNext;
			}
			else
			{
				rungOfLadderPrefab = campaignMap.prefabUnavailable;
			}
			
			// A missing prefab hides the slot but still advances both counters, keeping later
			// chests in place.
			if (rungOfLadderPrefab == null)
			{
				nextSlot.gameObject.SetActive(false);
				sameCount++;
				missionIndex++;
				continue;
			}

			nextSlot.gameObject.SetActive(true);
			
			// The pointer of the button present before Init is unregistered here, and whichever
			// button exists after Init is registered further down.
			if (showComplexElements && nextSlot.missionButton != null && nextSlot.missionButton.tutorialPointer != null)
			{
				tutorialManager.RemovePointer(nextSlot.missionButton.tutorialPointer);
			}
			
			nextSlot.Init(rungOfLadderPrefab, campaignMap, campaignMap.nextScreen, mission, missionIsPlayable, showComplexElements, showBossEffects);

			if (nextSlot.missionButton)
			{
				if (isRungOfLadder)
				{
					nextSlot.missionButton.ShowSwords(campaign.playerData.dataManager.heroes);
				}
				else
				{
					nextSlot.missionButton.HideSwords();
				}

				if (showBossEffects)
				{
					if (missionIsPartiallyCompleted)
					{
						nextSlot.missionButton.ShowRelic();
					}
					else
					{
						nextSlot.missionButton.HideRelic();
					}
				}
			}

			// Boss triggers are set here only when the reveal is not animated; BossVictory is held
			// back for DoExplodeMapButtons after the loop instead of being set directly.
			if (!animateOn && isBoss && !string.IsNullOrEmpty(nextSlot.bossSlotTrigger))
			{
				if (nextSlot.bossSlotTrigger == "BossVictory")
				{
					shouldHandleBossVictory = true;
				}
				else
				{
					MapMissionSlot.SetTriggerForBossSlot(nextSlot.missionButton, nextSlot.bossSlotTrigger);
				}
			}
			
			if (showComplexElements && tutorialManager.playerData.GetTutorialFlag("ForceNextMission") == true && isNextMission == true && nextSlot.missionButton != null)
			{
				Button buttonComp = nextSlot.missionButton.GetComponent<Button>();
				missionToForceNextButton = buttonComp;
			}
			
			if (showComplexElements && nextSlot.missionButton != null && nextSlot.missionButton.tutorialPointer != null)
			{
				tutorialManager.AddPointer(nextSlot.missionButton.tutorialPointer);
			}
			
			if (animateOn)
			{
				if (showBossEffects)
				{
					delay += delay2;
				}
				
				MapPiece mapPiece = nextSlot.gameObject.GetComponent<MapPiece>();
				if (mapPiece == null)
				{
					mapPiece = nextSlot.gameObject.AddComponent<MapPiece>();
				}
				mapPiece.enabled = true;
				// A boss piece also shows particles and receives delay3 as a second delay.
				if (showBossEffects)
				{
					mapPiece.DisplayParticles(campaignMap.bossEffectPrefab);
					mapPiece.DisplayDelay(delay, delay3);
				}
				else
				{
					mapPiece.DisplayDelay(delay);
				}
				delay += step2;
			}
			
			sameCount++;
			missionIndex++;
		}

		campaignMap.ClearJustCompletedFlags(campaign);
	
		if (missionSpecifiedSlot != null)
		{
			ScrollToAndShowSlot(missionSpecifiedSlot);
		}

		// Invoke starts the explosion sequence about 0.01 seconds later, after InitSlots and the
		// rest of InitWithCampaign have returned.
		if (shouldHandleBossVictory)
		{
			Invoke("DoExplodeMapButtons", 0.01f);
		}
	}

	/// <summary>
	/// Replaces any pending block: the timer, callback and flag are overwritten, so an earlier
	/// callback is dropped without running.
	/// </summary>
	void AddInputBlocker(float blockTime, Action newOnScrolled)
	{
		inputBlocked = true;
		onScrolled = newOnScrolled;
		inputBlockTimer = blockTime;
		inputBlocker.SetActive(true);
	}

	/// <summary>
	/// Zeroing the timer stops Update from firing the stored callback.
	/// </summary>
	void RemoveInputBlocker()
	{
		inputBlocked = false;
		inputBlockTimer = 0;
		inputBlocker.SetActive(false);
	}

	public void InitWithCampaign (CampaignData newCampaign, MissionData mission, bool resetVisuals)
	{
		InitWithCampaign(newCampaign, mission, true, true, resetVisuals);
	}

	/// <summary>
	/// Returns at once for the campaign already shown unless forceRefresh is set. Scenery is always
	/// regenerated for the first campaign or for uninitialized scenery. The reveal animates only
	/// the first time a campaign's map is shown, which is then recorded as viewed.
	/// </summary>
	public void InitWithCampaign (CampaignData newCampaign, MissionData mission, bool showComplexElements, bool shouldAnimate, bool resetVisuals, bool forceRefresh = false)
	{
		if (campaign == newCampaign && !forceRefresh)
		{
			return;
		}
		if (campaign == null || !scenery.Initialized())
		{
			resetVisuals = true;
		}
		Clear(resetVisuals);
		campaign = newCampaign;
		
		bool animateThisTime = shouldAnimate;
		if (shouldAnimate)
		{
			animateThisTime = !campaignMap.playerData.ViewedMap(campaign.number);
		}
		
		InitSlots(campaign, mission, animateThisTime, showComplexElements);
		
		// Shown slots go to the scenery as rects to avoid and hidden ones as line rects, so this
		// must follow InitSlots, which decides which slots are active.
		if (resetVisuals)
		{
			foreach(MapMissionSlot slot in slots)
			{
				RectTransform slotRect = slot.GetComponent<RectTransform>();
				if (slot.gameObject.activeSelf == true)
				{
					scenery.AddAvoidRect(slotRect);
				}
				else
				{
					scenery.AddLineRect(slotRect);	
				}
			}
			scenery.Generate(campaign.seed, campaign.sceneTheme, animateThisTime);
		}
		
		scenery.BringCloudsToFront();
		
		// Marked only after building, since ViewedMap was read above to decide whether to animate.
		if (animateThisTime)
		{
			campaignMap.playerData.SetViewedMap(campaign.number);
		}
	}

	/// <summary>
	/// Snaps the map to the resting animation for scrollPosition.
	/// </summary>
	void PlayAnimationForPosition ()
	{
		if (scrollPosition == ScrollPosition.Invalid)
		{
			return;
		}
		
		string animation = string.Empty;
		if (scrollPosition == ScrollPosition.Top)
		{
			animation = "OffTop";
		}
		else if (scrollPosition == ScrollPosition.Bottom)
		{
			animation = "OffBottom";
		}
		else if (scrollPosition == ScrollPosition.On)
		{
			animation = "On";
		}
		animationComponent.Play(animation);
	}
	
	/// <summary>
	/// Scrolls by moving the content's pivot and zeroing its anchored y. With content height 2000,
	/// viewport 800 and a slot at y -1500, relativeY is -1500 + 2000 - 400 = 100 and the pivot is
	/// 0.05; a slot at -200 gives 1400, clamped to 1200, pivot 0.6. Negative results clamp to pivot
	/// 0.
	/// </summary>
	void ScrollToAndShowSlot (MapMissionSlot scrollSlot)
	{
		RectTransform contentPlane = GetComponent<RectTransform>();
		RectTransform slotRect = scrollSlot.GetComponent<RectTransform>();
		RectTransform scrollRectTrans = transform.parent.GetComponent<RectTransform>();
		float height = contentPlane.rect.height;
		float scrollSize = scrollRectTrans.rect.height;
		float relativeY = slotRect.anchoredPosition3D.y;
		
		relativeY += height;
		relativeY -= scrollSize/2;
		if (relativeY > (height - scrollSize))
		{
			relativeY = (height - scrollSize);
		}
	
		float pivotY = relativeY/height;
		if (pivotY < 0)
		{
			pivotY = 0;
		}
	
		Vector2 pivot = contentPlane.pivot;
		pivot.y = pivotY;
		contentPlane.pivot = pivot;
		
		Vector3 pos = contentPlane.anchoredPosition3D;
		pos.y = 0;
		contentPlane.anchoredPosition3D = pos;
	}

	void SetNumChests (int numChests)
	{
		crusade.SetNumChests(numChests);
	}

	bool ChestAvailable (int chestIndex)
	{
		return crusade.ChestAvailable(chestIndex);
	}

	bool ChestOpened (int chestIndex)
	{
		return crusade.ChestOpened(chestIndex);
	}

	/// <summary>
	/// The opened prefab arrives in unavailablePrefab; once crusade reports the claim, the slot is
	/// rebuilt with that prefab and no click action.
	/// </summary>
	void ClaimChest (MapMissionSlot slot, MapMissionButton unavailablePrefab, int chestIndex)
	{
		MapMissionSlot theSlot = slot;
		MapMissionButton newPrefab = unavailablePrefab;
		crusade.ClaimChest(chestIndex, ()=>
		                   {
							theSlot.InitChest(newPrefab, null);
						   });
	}

	/// <summary>
	/// Coroutines cannot start on an inactive object, so the sequence is skipped if the map was
	/// hidden before this Invoke fired.
	/// </summary>
	protected void DoExplodeMapButtons()
	{
		if (isActiveAndEnabled == false)
		{
			return;
		}
	
		StartCoroutine(ExplodeMapButtons());
	}

	public void ResetBossAnimation()
	{
		for (int i = 0; i < slots.Count; i++)
		{
			MapMissionSlot slot = slots[i];
			slot.ResetBossAnimation();
		}
	}
	
	/// <summary>
	/// Puts every slot in BossNext, then after 0.8 seconds explodes each slot that has a button, in
	/// order, spacing the explosions to fit the auto-scroll time minus 2.8 seconds; if that time
	/// were 10 seconds with 5 buttons, each gap would be 1.44 seconds.
	/// </summary>
	IEnumerator ExplodeMapButtons()
	{
		// Shown without setting inputBlocked; RemoveInputBlockerAfterSeconds hides it 4.5 seconds
		// after the last explosion unless a timed block is active by then.
		inputBlocker.SetActive(true);

		for (int i = 0; i < slots.Count; i++)
		{
			MapMissionSlot slot = slots[i];
			MapMissionSlot.SetTriggerForBossSlot(slot.missionButton, "BossNext");
		}

		float delayBeforeExplosions = 0.8f;
		int numSlots = slots.FindAll(x => x.missionButton != null).Count;
		float timeBetweenExplosions = (CampaignMap.secondsBeforeAutoScroll - 2f - delayBeforeExplosions)/numSlots;
		
		yield return new WaitForSeconds(delayBeforeExplosions);

		for (int i = 0; i < slots.Count; i++)
		{
			MapMissionSlot slot = slots[i];
			
			if (slot.missionButton == null)
			{
				continue;
			}
			AudioSource explosionSound = campaignMap.slotExplodeSound;
			// Buttons with explosion particles explode their icon with the sound; others fall back
			// to the BossVictory trigger and play the sound here.
			if (slot.missionButton.slotExplosionParticles != null)
			{
				slot.missionButton.ExplodeIcon(explosionSound);
			}
			else
			{
				MapMissionSlot.SetTriggerForBossSlot(slot.missionButton, "BossVictory");
				if (explosionSound != null)
				{
					explosionSound.Play();
				}
			}
			
			yield return new WaitForSeconds(timeBetweenExplosions);
		}
		
		Invoke("RemoveInputBlockerAfterSeconds", 4.5f);
	}
	
	void RemoveInputBlockerAfterSeconds ()
	{
		if (inputBlocked == false)
		{
			inputBlocker.SetActive(false);
		}
	}

	public void OnScreenRotate ()
	{
		// Each slot's rotation is reset before the slot is told about the rotation; the event is
		// then passed to the scenery.
		foreach(MapMissionSlot slot in slots)
		{
			slot.transform.rotation = Quaternion.identity;
			slot.OnScreenRotation();
		}
		scenery.OnScreenRotate();
	}
}
