/*
 * Keeps three cooldown deadlines, each stored in PlayerPrefs as a DateTime string under its own
 * key. On first access, the lazy singleton parses all three saved strings into NextFreeDTimes.
 * SetFreeTime moves one deadline 180 seconds ahead and writes all three strings back.
 * GetCoolingDownTime formats the time left and IsCoolingDownOver checks whether it has passed.
 */
using System;
using UnityEngine;


public class WatchFreeViewSystem
{
    private static WatchFreeViewSystem _instance;

    /// <summary>
    /// Key order matches NextFreeDTimes indexes 0 to 2, the only valid ids.
    /// </summary>
    string[] prefsKeys = new string[] { "GiftNextTimeStr", "CoinboxNextFreeTimeStr", "RestoreNextFreeTimeStr" };

    public DateTime[] NextFreeDTimes = new DateTime[3];

    #region Properties
    public static WatchFreeViewSystem Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new WatchFreeViewSystem();
                // Awake is a plain method here, run once by this getter.
                _instance.Awake();
            }
            return _instance;
        }
    }
    #endregion

    void Awake()
    {
        NextFreeDTimes[0] = DateTime.Parse(NextFreeTimeStrs[0]);
        NextFreeDTimes[1] = DateTime.Parse(NextFreeTimeStrs[1]);
        NextFreeDTimes[2] = DateTime.Parse(NextFreeTimeStrs[2]);
    }


    public void SetFreeTime(int id)
    {
        NextFreeDTimes[id] = DateTime.Now.AddSeconds(180.0);
        // Reading all three and writing all three also saves never-set keys with the current time
        // as their value.
        string[] strs = NextFreeTimeStrs;
        strs[id] = NextFreeDTimes[id].ToString();
        NextFreeTimeStrs = strs;
    }

    /// <summary>
    /// A key that was never saved reads back as the current local time, as DateTime.Now compares it.
    /// </summary>
    string[] NextFreeTimeStrs
    {
        get
        {
            return new string[] { 
            PlayerPrefs.GetString(prefsKeys[0], DateTime.Now.ToString()),
            PlayerPrefs.GetString(prefsKeys[1],DateTime.Now.ToString()),
            PlayerPrefs.GetString(prefsKeys[2],DateTime.Now.ToString())
            };
        }
        set
        {
            PlayerPrefs.SetString(prefsKeys[0], value[0]);
            PlayerPrefs.SetString(prefsKeys[1], value[1]);
            PlayerPrefs.SetString(prefsKeys[2], value[2]);
        }
    }

    public string GetCoolingDownTime(int id)
    {
        TimeSpan span = NextFreeDTimes[id] - DateTime.Now;
        // Only minutes and seconds are shown: 95 seconds left gives "01:35".
        return string.Format("{0:D2}:{1:D2}", span.Minutes, span.Seconds);
    }

    public bool IsCoolingDownOver(int id)
    {
        // Returns true only once the current time is strictly past the deadline.
        if (DateTime.Compare(DateTime.Now, NextFreeDTimes[id]) > 0)
        {
            return true;
        }
        return false;
    }

}
