using System;
using System.Collections.Generic;

/// <summary>
/// What the player did on one stage (part of GameStatistics): plays, quits, and the items used in
/// the current play.
/// </summary>
public class StageStatistics
{
    public int PlayCount;
    public int QuitCount;

    /// <summary>
    /// Steps made before the last quit.
    /// </summary>
    public int QuitStep;

    /// <summary>
    /// Items used in the current play (index = item number).
    /// </summary>
    public List<int> ItemsThisPlay = new List<int>();

    internal GameStatistics Owner;

    public void StartPlay()
    {
        PlayCount++;
        ItemsThisPlay.Clear();
    }

    /// <summary>
    /// Counts an item used in this play, in the totals of GameStatistics, and in the most
    /// hammers used in one play.
    /// </summary>
    public void UserItem(PurchasedItem item)
    {
        while (ItemsThisPlay.Count <= (int)item)
        {
            ItemsThisPlay.Add(0);
        }
        ItemsThisPlay[(int)item]++;
        Owner.UsedItems[(int)item]++;
        if (item == PurchasedItem.ItemInGame_Hammer)
        {
            Owner.MaxUseHammerInGame = Math.Max(Owner.MaxUseHammerInGame, ItemsThisPlay[(int)item]);
        }
    }
}
