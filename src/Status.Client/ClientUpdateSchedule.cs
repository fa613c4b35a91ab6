/*
 * From local wall-clock time, works out whether the current minute is the daily apply time and how
 * long to wait until it next comes round. Out-of-range times are replaced by the 03:00 default.
 */
using System;

namespace Status.Client;

public static class ClientUpdateSchedule
{
    public static bool IsInApplyWindow(DateTime now, TimeSpan applyAt)
    {
        applyAt = Normalize(applyAt);
        return now.Hour == applyAt.Hours && now.Minute == applyAt.Minutes;
    }

    public static TimeSpan DelayUntilNextApply(DateTime now, TimeSpan applyAt)
    {
        applyAt = Normalize(applyAt);
        var next = now.Date.Add(applyAt);
        // Exactly at the apply time the next day is chosen: at 03:00:00 with 03:00 the wait is
        // 24h, and at 02:59:30 it is 30s.
        if (now >= next)
        {
            next = next.AddDays(1);
        }

        return next - now;
    }

    private static TimeSpan Normalize(TimeSpan applyAt)
    {
        if (applyAt < TimeSpan.Zero || applyAt >= TimeSpan.FromDays(1))
        {
            return ClientUpdateAt.Parse(ClientUpdateAt.Default);
        }

        return applyAt;
    }
}
