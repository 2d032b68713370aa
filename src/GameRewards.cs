using System.Collections.Generic;

/// <summary>
/// A set of rewards (coins, pet points, items, gift bags), as read by
/// CapsConfig.TranslateStrToRewards from the config tables.
/// </summary>
public class GameRewards
{
    public class RewardValue
    {
        public GameRewardType Type { get; set; }

        /// <summary>
        /// The item given, for rewards of type Item.
        /// </summary>
        public PurchasedItem ItemId { get; set; }

        /// <summary>
        /// Coins, pet points or item count; for Gift the id of the gift bag.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Hours an item lasts once given; 0 means it does not expire.
        /// </summary>
        public int TimeLimit { get; set; }
    }

    public List<RewardValue> Items { get; private set; }

    public GameRewards()
    {
        Items = new List<RewardValue>();
    }
}
