/*
 * Counts down to the next free chest and shows the remaining time. When the time runs out, it
 * makes the chest free through Chests. Init must run first to set the countdown from player data.
 * Update then ticks only while time remains and no free chest is active, and ResetCountdown starts
 * a full interval again.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class ChestTimer : MonoBehaviour
{
    public Chests chests;
    public TextMeshProUGUI timerText;

    /// <summary>
    /// Seconds left until the next free chest. Zero means no countdown is running, and Update then
    /// does nothing.
    /// </summary>
    float countdownTime = 0;

    public void Init()
    {
        if (chests.playerData.FreeChestDue())
        {
            chests.MakeChestFree();
            countdownTime = 0;
        }
        else
        {
            countdownTime = chests.playerData.SecondsUntilNextFreeChest();
        }
        UpdateCountdown(countdownTime);
    }

    #region MonoBehaviour

    void Update()
    {
        if (countdownTime > 0 && !chests.freeIsActive)
        {
            countdownTime -= Time.deltaTime;
            // The countdown is clamped to zero, so MakeChestFree fires once. Later frames fail the
            // positive check and stop.
            if (countdownTime <= 0)
            {
                countdownTime = 0;
                chests.MakeChestFree();
            }
            UpdateCountdown(countdownTime);
        }
    }

    #endregion

    /// <summary>
    /// The label is not refreshed here. The next Update redraws it if the free chest is inactive.
    /// </summary>
    public void ResetCountdown()
    {
        countdownTime = PlayerData.SecondsBetweenFreeChests();
        chests.playerData.ResetChestCountdown();
    }

    public void UpdateCountdown(float secondsToGo)
    {
        timerText.text = TimeManager.TimeStringFromSeconds(secondsToGo, true);
    }
}
