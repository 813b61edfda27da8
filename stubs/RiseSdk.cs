// Stand-in for the ad and rating SDK, which can't be had here: it shows no ad and rates nothing,
// it logs what it is asked and keeps it where a test can read it.
using System.Collections.Generic;
using UnityEngine;

public class RiseSdk
{
    private static readonly RiseSdk _instance = new RiseSdk();

    public static RiseSdk Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// No reward ad is ready unless a test makes one ready.
    /// </summary>
    public bool rewardAdReady = false;

    /// <summary>
    /// What the game asked, in order, for example "ShowRewardAd 8" and "Rate".
    /// </summary>
    public readonly List<string> asked = new List<string>();

    public bool HasRewardAd()
    {
        return rewardAdReady;
    }

    public void ShowRewardAd(int id)
    {
        Ask("ShowRewardAd " + id);
    }

    public void Rate()
    {
        Ask("Rate");
    }

    private void Ask(string what)
    {
        Debug.Log("RiseSdk: " + what);
        asked.Add(what);
    }
}
