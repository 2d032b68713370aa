// Stands in for TalkingData game analytics (TDGA*): each event is written to the log.
using UnityEngine;

public static class TDGAItem
{
    /// <summary>
    /// Unlike the TalkingData SDK, which reports events to its service, these methods send nothing.
    /// </summary>
    public static void OnPurchase(string item, int itemNumber, double priceInVirtualCurrency)
    {
        Debug.Log(string.Format("TalkingData: item purchase {0} x{1} for {2}", item, itemNumber, priceInVirtualCurrency));
    }

    public static void OnUse(string item, int itemNumber)
    {
        Debug.Log(string.Format("TalkingData: item use {0} x{1}", item, itemNumber));
    }
}

public static class TDGAMission
{
    public static void OnBegin(string missionId)
    {
        Debug.Log("TalkingData: mission begin " + missionId);
    }

    public static void OnCompleted(string missionId)
    {
        Debug.Log("TalkingData: mission completed " + missionId);
    }
}

public static class TDGAVirtualCurrency
{
    public static void OnReward(double currencyAmount, string reason)
    {
        Debug.Log(string.Format("TalkingData: reward {0} for {1}", currencyAmount, reason));
    }
}
