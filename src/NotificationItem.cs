using System;
using Newtonsoft.Json;

/// <summary>
/// A local notification scheduled when the game closes: its kind, when it fires, its text key and
/// the coins it gives a player who comes back after it fired.
/// </summary>
public class NotificationItem
{
    public NotificationManager.NotificationType Type;
    public DateTime FireTime;
    public string Message;
    public int Gold;
    /// <summary>
    /// Set once the comeback through this notification has been counted.
    /// </summary>
    public bool Counted;

    [JsonIgnore]
    public GameRewards Rewards
    {
        get
        {
            GameRewards rewards = new GameRewards();
            if (Gold > 0)
            {
                GameRewards.RewardValue gold = new GameRewards.RewardValue();
                gold.Type = GameRewardType.Gold;
                gold.Value = Gold;
                rewards.Items.Add(gold);
            }
            return rewards;
        }
    }
}
