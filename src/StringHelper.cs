using System;

/// <summary>
/// Countdown texts, "HH:MM:SS" with the hours counted in full (a span of two days shows 48 hours and
/// more).
/// </summary>
public class StringHelper
{
    public static string GetTimeCountDownString(TimeSpan left)
    {
        if (left < TimeSpan.Zero)
        {
            left = TimeSpan.Zero;
        }
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)left.TotalHours, left.Minutes, left.Seconds);
    }

    /// <summary>
    /// The time left in today's challenge, which ends at the server's midnight. leftSeconds is the
    /// whole seconds left: it is 0 in the last second of the day, and isTodayEnd is then true.
    /// </summary>
    public static string GetTimeCountDownString(out long leftSeconds, out bool isTodayEnd)
    {
        DateTime now = GlobalVars.ServerTime;
        TimeSpan left = now.Date.AddDays(1) - now;
        leftSeconds = (long)left.TotalSeconds;
        isTodayEnd = leftSeconds == 0;
        return GetTimeCountDownString(TimeSpan.FromSeconds(leftSeconds));
    }
}
