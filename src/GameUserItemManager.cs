using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// The items the player owns. An item can be held as several kinds at once: normal copies (kept
/// under "UserItems"), copies that expire (also under "UserItems", one entry per grant), free
/// copies (kept in LocalUser.FreeItems, saved under "FreeItems"), and in a challenge the power a
/// pet has collected, offered as a temporary copy. Using an item spends the pet copy first, then
/// free copies, then the copies that expire soonest, then normal ones.
/// </summary>
public class GameUserItemManager
{
    public enum UserItemType
    {
        Normal,
        Time,
        FreeBox,
        PetItem,
    }

    public class GameUserItem
    {
        public PurchasedItem Item { get; internal set; }

        public UserItemType Type { get; internal set; }

        public int Count { get; internal set; }

        /// <summary>
        /// When a Time copy expires; DateTime.MinValue for the other kinds.
        /// </summary>
        public DateTime EndTime { get; internal set; }

        public TimeSpan LeftTime
        {
            get
            {
                if (EndTime == DateTime.MinValue)
                {
                    return TimeSpan.Zero;
                }
                return EndTime - GlobalVars.TimeNow;
            }
        }

        public GameItem ItemData
        {
            get
            {
                return CapsConfig.GameItems[(int)Item];
            }
        }
    }

    public static GameUserItemManager Instance { get; private set; }

    /// <summary>
    /// Called from Update with the copies that have just expired.
    /// </summary>
    public Action<List<GameUserItem>> OnItemTimeOut;

    private readonly Dictionary<PurchasedItem, GameUserItem> m_normalItems = new Dictionary<PurchasedItem, GameUserItem>();
    private readonly Dictionary<PurchasedItem, GameUserItem> m_freeItems = new Dictionary<PurchasedItem, GameUserItem>();
    private readonly Dictionary<PurchasedItem, GameUserItem> m_petItems = new Dictionary<PurchasedItem, GameUserItem>();
    private readonly List<GameUserItem> m_timeItems = new List<GameUserItem>();

    /// <summary>
    /// Reads the saved items: "UserItems" entries are "Item:count" or "Item:count:endTicks",
    /// LocalUser.FreeItems is "Item:count,Item:count".
    /// </summary>
    public GameUserItemManager()
    {
        Instance = this;
        foreach (string entry in DB.GetStringArray("UserItems"))
        {
            string[] parts = entry.Split(':');
            PurchasedItem item = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), parts[0]);
            int count = int.Parse(parts[1], CultureInfo.InvariantCulture);
            if (parts.Length > 2)
            {
                m_timeItems.Add(NewItem(item, UserItemType.Time, count, new DateTime(long.Parse(parts[2], CultureInfo.InvariantCulture))));
            }
            else
            {
                GetNormalItem(item).Count = count;
            }
        }
        string freeItems = LocalUser.Current.FreeItems ?? string.Empty;
        foreach (string entry in freeItems.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = entry.Split(':');
            PurchasedItem item = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), parts[0]);
            m_freeItems[item] = NewItem(item, UserItemType.FreeBox, int.Parse(parts[1], CultureInfo.InvariantCulture), DateTime.MinValue);
        }
    }

    private static GameUserItem NewItem(PurchasedItem item, UserItemType type, int count, DateTime endTime)
    {
        GameUserItem userItem = new GameUserItem();
        userItem.Item = item;
        userItem.Type = type;
        userItem.Count = count;
        userItem.EndTime = endTime;
        return userItem;
    }

    private GameUserItem GetNormalItem(PurchasedItem item)
    {
        GameUserItem userItem;
        if (!m_normalItems.TryGetValue(item, out userItem))
        {
            userItem = NewItem(item, UserItemType.Normal, 0, DateTime.MinValue);
            m_normalItems.Add(item, userItem);
        }
        return userItem;
    }

    /// <summary>
    /// Every copy of the item, in the order they are spent. In a challenge, while a pet has
    /// collected the power for the item, that power is a pet copy.
    /// </summary>
    private List<GameUserItem> GetCopies(PurchasedItem item)
    {
        List<GameUserItem> copies = new List<GameUserItem>();
        GameUserItem userItem;
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge && PetManager.Singleton != null &&
            PetManager.Singleton.CanUseCollectedPowerInGameByItemId(item))
        {
            if (!m_petItems.TryGetValue(item, out userItem))
            {
                userItem = NewItem(item, UserItemType.PetItem, 1, DateTime.MinValue);
                m_petItems.Add(item, userItem);
            }
            copies.Add(userItem);
        }
        if (m_freeItems.TryGetValue(item, out userItem))
        {
            copies.Add(userItem);
        }
        copies.AddRange(m_timeItems.Where(p => p.Item == item).OrderBy(p => p.EndTime));
        copies.Add(GetNormalItem(item));
        return copies;
    }

    /// <summary>
    /// Adds copies of the item; with a time limit (hours) they expire that long from now.
    /// </summary>
    public void AddItem(PurchasedItem item, int count, int timeLimit = 0)
    {
        if (timeLimit > 0)
        {
            m_timeItems.Add(NewItem(item, UserItemType.Time, count, GlobalVars.TimeNow.AddHours(timeLimit)));
        }
        else
        {
            GetNormalItem(item).Count += count;
        }
        Save();
    }

    /// <summary>
    /// Sets the number of normal copies (for example the challenge chances of the day).
    /// </summary>
    public void RefreshItem(PurchasedItem item, int count)
    {
        GetNormalItem(item).Count = count;
        Save();
    }

    /// <summary>
    /// The copy that would be spent next; the normal copies (possibly none) when no other is held.
    /// </summary>
    public GameUserItem GetItem(PurchasedItem item)
    {
        return GetCopies(item).FirstOrDefault(p => p.Count > 0) ?? GetNormalItem(item);
    }

    /// <summary>
    /// The copy of the item that expires first, or null when none of its copies expire.
    /// </summary>
    public GameUserItem GetTimeItem(PurchasedItem item)
    {
        return m_timeItems.Where(p => p.Item == item).OrderBy(p => p.EndTime).FirstOrDefault();
    }

    public int GetItemCount(PurchasedItem item)
    {
        return GetCopies(item).Sum(p => p.Count);
    }

    public int GetItemCountByItemType(PurchasedItem item, UserItemType type)
    {
        return GetCopies(item).Where(p => p.Type == type).Sum(p => p.Count);
    }

    /// <summary>
    /// The copies shown in the bag: every held copy but the pets', by item.
    /// </summary>
    public List<GameUserItem> GetBagItems()
    {
        return m_normalItems.Values.Concat(m_freeItems.Values).Concat(m_timeItems)
            .Where(p => p.Count > 0)
            .OrderBy(p => p.Item)
            .ToList();
    }

    /// <summary>
    /// Spends count copies of the item; false, spending nothing, when fewer are held. With
    /// submitUse the use is also reported (pre-game items are reported by the game itself).
    /// </summary>
    public bool UseItem(PurchasedItem item, int count, bool submitUse = true)
    {
        if (GetItemCount(item) < count)
        {
            return false;
        }
        int left = count;
        foreach (GameUserItem copy in GetCopies(item))
        {
            int spent = Math.Min(left, copy.Count);
            copy.Count -= spent;
            left -= spent;
            if (copy.Count == 0)
            {
                if (copy.Type == UserItemType.PetItem)
                {
                    m_petItems.Remove(item);
                }
                else if (copy.Type == UserItemType.FreeBox)
                {
                    m_freeItems.Remove(item);
                }
                else if (copy.Type == UserItemType.Time)
                {
                    m_timeItems.Remove(copy);
                }
            }
            if (left == 0)
            {
                break;
            }
        }
        Save();
        if (submitUse)
        {
            Match3Application.Singleton.SubmitUseItemData(item.ToString());
        }
        return true;
    }

    /// <summary>
    /// Drops the pet copies when a challenge ends.
    /// </summary>
    public void ClearTemporaryPetItem()
    {
        m_petItems.Clear();
    }

    /// <summary>
    /// Removes the copies whose time has run out and reports them through OnItemTimeOut.
    /// </summary>
    public void Update()
    {
        DateTime now = GlobalVars.TimeNow;
        List<GameUserItem> expired = m_timeItems.Where(p => p.EndTime <= now).ToList();
        if (expired.Count == 0)
        {
            return;
        }
        m_timeItems.RemoveAll(p => expired.Contains(p));
        Save();
        if (OnItemTimeOut != null)
        {
            OnItemTimeOut(expired);
        }
    }

    private void Save()
    {
        List<string> entries = new List<string>();
        foreach (GameUserItem userItem in m_normalItems.Values.Where(p => p.Count > 0))
        {
            entries.Add(userItem.Item + ":" + userItem.Count);
        }
        foreach (GameUserItem userItem in m_timeItems)
        {
            entries.Add(userItem.Item + ":" + userItem.Count + ":" + userItem.EndTime.Ticks);
        }
        DB.SetStringArray("UserItems", entries.ToArray());

        LocalUser.Current.FreeItems = string.Join(",", m_freeItems.Values.Select(p => p.Item + ":" + p.Count));
        DB.SetString("FreeItems", LocalUser.Current.FreeItems);
    }
}
