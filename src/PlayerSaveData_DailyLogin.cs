/*
 * Daily-login save segment: the last claimed day and a day, month and year, each -1 until set,
 * plus a timestamp and a usingNewData flag that starts false.
 */
using UnityEngine;

public class PlayerSaveData_DailyLogin
{
    public bool                         usingNewData =                  false;
    public double                       saveTimeStamp =                 0.0;
    public int                          lastClaimedDay =                -1;
    public int                          day =                           -1;
    public int                          month =                         -1;
    public int                          year =                          -1;
}
