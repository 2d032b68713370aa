/// <summary>
/// Pops the notification through the base class, then shows its rewards as a gift bag on the map.
/// </summary>
class BirzzleNotificationManager : NotificationManager
{
    protected override void DoPopNotification(NotificationItem item)
    {
        base.DoPopNotification(item);
        UIGetGiftBag.PopInMap(item.Rewards);
    }
}
