/*
 * Pins the daily update apply-time rules. The apply window spans the whole minute of the
 * configured time, and the delay runs to the next occurrence today or, once that is reached,
 * tomorrow. Out-of-range times fall back to three o'clock, and text times are trimmed, cut to
 * hours and minutes, or replaced by that default.
 */
using Status.Client;

namespace LedPanelDisplay.Tests;

public class UpdateScheduleTests
{
    private static readonly DateTime Day = new(2026, 12, 14);

    [Fact]
    public void The_apply_window_is_the_whole_minute_of_the_apply_time()
    {
        var at = TimeSpan.FromHours(3);
        // Second 59 of 03:00 is still inside the window, while 03:01 and 02:59 are not.
        Assert.True(ClientUpdateSchedule.IsInApplyWindow(Day.AddHours(3).AddSeconds(59), at));
        Assert.False(ClientUpdateSchedule.IsInApplyWindow(Day.AddHours(3).AddMinutes(1), at));
        Assert.False(ClientUpdateSchedule.IsInApplyWindow(Day.AddHours(2).AddMinutes(59), at));
    }

    [Fact]
    public void The_next_apply_is_later_today_or_else_tomorrow()
    {
        var at = new TimeSpan(4, 30, 0);
        Assert.Equal(TimeSpan.FromMinutes(90), ClientUpdateSchedule.DelayUntilNextApply(Day.AddHours(3), at));
        // Exactly at the apply time the delay is a full day, not zero.
        Assert.Equal(TimeSpan.FromDays(1), ClientUpdateSchedule.DelayUntilNextApply(Day.Add(at), at));
        Assert.Equal(TimeSpan.FromHours(23), ClientUpdateSchedule.DelayUntilNextApply(Day.AddHours(5).AddMinutes(30), at));
    }

    [Theory]
    [InlineData(-1)]
    [InlineData(24)]
    public void An_out_of_range_apply_time_means_three_oclock(int hours)
    {
        // With -1 h or 24 h the default 03:00 is used, which from 02:00 is one hour away.
        Assert.Equal(TimeSpan.FromHours(1), ClientUpdateSchedule.DelayUntilNextApply(Day.AddHours(2), TimeSpan.FromHours(hours)));
        Assert.True(ClientUpdateSchedule.IsInApplyWindow(Day.AddHours(3), TimeSpan.FromHours(hours)));
    }

    [Theory]
    [InlineData("07:30", "07:30", true)]
    [InlineData(" 7:30 ", "07:30", true)]
    [InlineData("07:30:15", "07:30", true)]
    [InlineData("24:00", "03:00", false)]
    [InlineData(null, "03:00", false)]
    public void Update_times_normalize_or_fall_back_to_the_default(string? value, string expected, bool accepted)
    {
        Assert.Equal(expected, ClientUpdateAt.Normalize(value));
        Assert.Equal(accepted, ClientUpdateAt.TryParse(value, out var time));
        // Format of the parsed value matches Normalize in every case, so a refused parse leaves a
        // value that formats as the default.
        Assert.Equal(expected, ClientUpdateAt.Format(time));
    }
}
