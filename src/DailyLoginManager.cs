/*
 * Builds a calendar of daily login rewards from TSV rows, one DailyLoginData per day. It tracks
 * which days are claimed using the last claim's day number and date, which are stored in
 * playerData. SetAvailability and RewardAvailableToClaim first run MigrateData to move the legacy
 * generic record into that store. Then they compare the stored date against UnbiasedTime's current
 * date. SetAvailability marks each entry Claimed, Available or Unavailable, and ClaimReward then
 * accepts only an Available entry. ClaimReward records the claim before granting the reward
 * through itemsManager or playerData.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class DailyLoginData
{
    /// <summary>
    /// Not read from the TSV; SetAvailability and ClaimReward set it.
    /// </summary>
    public DailyLoginManager.ButtonState state;
    public BeardyInt day = -1;
    public BeardyString rewardType = string.Empty;
    public BeardyString secondaryType = string.Empty;
    public BeardyString size = string.Empty;
    public BeardyInt quantity = 0;
}

public partial class DailyLoginManager : MonoBehaviour 
{
    /// <summary>
    /// Key of the legacy generic record that MigrateData reads and then removes.
    /// </summary>
    static string EventName = "DailyCalendar";
    public PlayerData playerData;
    public ItemsManager itemsManager;

    public enum ButtonState
    {
        Unavailable,
        Available,
        Claimed,
    }

    public List<DailyLoginData> loginData = new List<DailyLoginData>();

    private int lastClaimed = -1;

    public TSVParser loginDataParser;

    /// <summary>
    /// Does nothing when no parser is assigned. Rows are appended to loginData, which is never
    /// cleared here, so a second call adds every day again.
    /// </summary>
    public void ParseData()
    {
        if (loginDataParser != null)
        {
            var data = loginDataParser.Parse();
            CreateLoginDataFromData(data);
        }
    }

    public void CreateLoginDataFromData(List<Dictionary<string, string>> data)
    {
        for (int i = 0; i < data.Count; ++i)
        {
            Dictionary<string, string> dataEntry = data[i];
            AddLoginDataWithData(dataEntry);
        }
    }

    public void AddLoginDataWithData(Dictionary<string, string> data)
    {
        DailyLoginData dailyData = new DailyLoginData();
        // int.Parse throws if the Day or Quantity text is not an integer, so one bad row stops the
        // load partway through.
        dailyData.day = int.Parse(TSVParser.SafelyGetDataString(data, "Day"));
        dailyData.rewardType = TSVParser.SafelyGetDataString(data, "Reward Type");
        dailyData.secondaryType = TSVParser.SafelyGetDataString(data, "Secondary Type");
        dailyData.size = TSVParser.SafelyGetDataString(data, "Size");
        dailyData.quantity = int.Parse(TSVParser.SafelyGetDataString(data, "Quantity"));

        loginData.Add(dailyData);    
    }

    public void SetIcon(DailyLoginData data, Image icon)
    {
        string iconName = IconName(data);

        Sprite sprite = null;
        // Token icons end in "_Evo", so the suffixes 1 to 3 are tried in turn. For example,
        // "Portrait_X_Evo1" is tried, then "Portrait_X_Evo2", and the first sprite found is used.
        if (iconName.Contains("_Evo"))
        {
            for (int i = 1; i <= 3; ++i)
            {
                string iconNameWithEvo = iconName + i;
                sprite = AssetsManager.GetSprite(iconNameWithEvo);
                if (sprite != null)
                {
                    break; 
                }
            }
        }
        else
        {
            // An unrecognised reward type gives an empty name, and the icon is left unchanged.
            if (iconName == string.Empty)
            {
                return;
            }
            sprite = AssetsManager.GetSprite(iconName);
        }

        // If no sprite was found, the icon keeps whatever sprite it already had.
        if (sprite != null)
        {
            icon.sprite = sprite;
        }
    }

    private string IconName(DailyLoginData data)
    {
        string iconName = string.Empty;
        switch (data.rewardType)
        {
            case "Potions":
                iconName = PotionId(data);
                break;
            
            case "Tokens":
                iconName = "Portrait_" + data.secondaryType + "_Evo";
                break;

            case "Gems":
                iconName = "icon_topmenu_gem_green";
                break;

            case "Stars":
                iconName = "icon_topmenu_star_gold";
                break;

            case "Relics":
                iconName = "Relic_Volatile";
                break;
        }

        return iconName;
    }

    /// <summary>
    /// Example: the last claimed day is 3, claimed before today. Days 1 to 3 become Claimed, day 4
    /// Available and day 5 onward Unavailable. If the claim was made today, day 4 is Unavailable as
    /// well.
    /// </summary>
    public void SetAvailability()
    {
        MigrateData();
        int lastClaimedDay = 0;
        bool canClaimToday = true;

        if (NewMonth())
        {
            // The reset is written to playerData, and lastClaimedDay stays 0, so day 1 becomes
            // Available.
            ClearLoginData();
        }
        else
        {
            lastClaimedDay = GetLastClaimedDay();
            canClaimToday = LastClaimWasBeforeToday();
        }

        foreach (DailyLoginData data in loginData)
        {
            if (data.day <= lastClaimedDay)
            {
                data.state = ButtonState.Claimed;
            }
            else if (data.day == lastClaimedDay + 1 && canClaimToday)
            {
                data.state = ButtonState.Available;
            }
            else
            {
                data.state = ButtonState.Unavailable;
            }
        }
    }

    /// <summary>
    /// Unlike SetAvailability, a new month here only reports true and does not clear the stored
    /// record.
    /// </summary>
    public bool RewardAvailableToClaim()
    {
        MigrateData();
        if (NewMonth())
        {
            return true;
        }

        return LastClaimWasBeforeToday();
    }

    void ClearLoginData()
    {
        SetLastClaimData(-1, -1, -1, -1);
    }

    int GetLastClaimedDay()
    {
        return playerData.GetLastDailyLoginDay();
    }

    void SetLastClaimData(int day, DateTime claimTime)
    {
        SetLastClaimData(day, claimTime.Day, claimTime.Month, claimTime.Year);
    }

    void SetLastClaimData(int dayClaimed, int day, int month, int year)
    {
        playerData.SetLastDailyData(dayClaimed, day, month, year);
    }

    /// <summary>
    /// Returns false and leaves claimTime untouched when playerData has no record. The stored date
    /// has no time of day.
    /// </summary>
    bool GetLastClaim(ref DateTime claimTime)
    {
        int day = 0, month = 0, year = 0;
        if (!playerData.GetLastDailyLogin(ref day, ref month, ref year))
        {
            return false;
        }
        claimTime = new DateTime(year, month, day);
        return true;
    }

    bool LastClaimWasBeforeToday()
    {
        DateTime today = Now().Date;

        DateTime lastClaimTime = today;
        if (!GetLastClaim(ref lastClaimTime))
        {
            return true;
        }

        // Both sides are midnight dates, so a claim made earlier today compares equal and returns
        // false.
        return lastClaimTime < today;
    }

    bool NewMonth()
    {
        DateTime now = Now();
        DateTime firstOfMonth = new DateTime(now.Year, now.Month, 1);

        DateTime lastClaimTime = firstOfMonth;
        if (!GetLastClaim(ref lastClaimTime))
        {
            return true;
        }

        // A claim in any earlier month, including the same month of a previous year, falls before
        // the first of the current month.
        return lastClaimTime < firstOfMonth;
    }

    /// <summary>
    /// Example: in a 28-day February, entries for days 29 to 31 return false.
    /// </summary>
    public bool DateIsInThisMonth(DailyLoginData data)
    {
        DateTime now = Now();
        int daysInMonth = DateTime.DaysInMonth(now.Year, now.Month);
        return data.day <= daysInMonth;
    }

    public void ClaimReward(DailyLoginData data)
    {
        // Only Available days pay out, and a claimed day is marked Claimed at once.
        if (data.state != ButtonState.Available)
        {
            return;
        }
        data.state = ButtonState.Claimed;
        // The claim is persisted before the reward is granted.
        SetLastClaimData(data.day, Now());
        GiveReward(data);
    }


    void GiveReward(DailyLoginData data)
    {
        OurLog.Log("Reward claimed: " + data.quantity + " " + data.rewardType);
        switch (data.rewardType)
        {
            case "Potions":
                string potionId = PotionId(data);
                itemsManager.AddUnusedItem(itemsManager.GenerateChestItem(ItemsManager.ItemType.Consumable, ItemsManager.CurrencyType.Invalid, potionId, data.quantity, data.quantity, 1, true));
                break;

            case "Tokens":
                itemsManager.AddFragment(data.secondaryType, data.quantity);
                break;

            case "Gems":
                playerData.AddGems(data.quantity);
                break;

            case "Stars":
                playerData.AddStars(data.quantity);
                break;

            case "Relics":
                playerData.AddInactiveRelics(data.quantity);
                break;
        }
    }

    /// <summary>
    /// Example: a secondary type of "Mana" with size "Large" gives "Potion_Mana_Large". "Health"
    /// ignores size and gives "Potion_Health".
    /// </summary>
    string PotionId(DailyLoginData data)
    {
        string potionId = "Potion_" + data.secondaryType;
        if (data.secondaryType != "Health")
        {
            potionId += "_" + data.size;
        }
        return potionId;
    }

    /// <summary>
    /// Every date check in this class reads the time from this one source.
    /// </summary>
    static DateTime Now()
    {
        return UnbiasedTime.Instance.Now();
    }

    /// <summary>
    /// Runs on every availability check but returns at once when playerData reports the new format.
    /// Otherwise it copies the legacy last-used time and day count, defaulting the count to 0, into
    /// the new record. Both legacy entries are removed even when no legacy time existed.
    /// </summary>
    public void MigrateData()
    {
        if (playerData.GetUsingNewDailyLogin())
        {
            return;
        }

        DateTime lastClaimTime = Now();
        if (playerData.GetLastUsedGeneric(EventName, ref lastClaimTime))
        {
            int day = playerData.GenericData(EventName, 0);
            SetLastClaimData(day, lastClaimTime);
        }

        playerData.RemoveRecordedGenericUsed(EventName);
        playerData.RemoveGenericData(EventName);
    }


    static Dictionary<string, int> numberOfFrames;

    static Dictionary<string, int> numberOfSizes;
}
