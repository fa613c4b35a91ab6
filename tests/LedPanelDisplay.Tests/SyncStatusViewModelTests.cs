/*
 * Checks, in Icelandic and in the neutral culture, that the sync status view model starts ready
 * and offline with no recorded sync. It records a last-success time only from a successful sync
 * result, and switching cloud reachability changes the connectivity prefix. While reachable, the
 * last-success time is left out of the line.
 */
using System.Globalization;
using LedPanelDisplay.Configuration;
using LedPanelDisplay.Resources;
using LedPanelDisplay.Services;
using LedPanelDisplay.ViewModels;

namespace LedPanelDisplay.Tests;

public class SyncStatusViewModelTests
{
    [Theory]
    [InlineData("is-IS")]
    [InlineData("en-US")]
    public void Connectivity_line_follows_reachability_and_a_successful_sync_in_each_language(string culture)
    {
        ClientUiCulture.Apply(culture);
        // Any culture other than is-IS is checked against the neutral texts, so en-US expects the
        // fallback strings.
        var texts = culture == "is-IS" ? Ui.IS : Ui.Neutral;
        var viewModel = new SyncStatusViewModel();
        Assert.Equal(texts.StatusReady, viewModel.StatusText);
        Assert.Equal($"{texts.ConnectivityOffline} · {texts.ConnectivityLastSuccess(texts.StatusNever)}", viewModel.ConnectivityText);

        var syncedAt = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);
        // A failed result that carries a time must not count as a success, so the line still shows
        // the never text.
        viewModel.UpdateFromSyncResult(new SyncResult { Success = false, LastSyncTime = syncedAt });
        Assert.Contains(texts.StatusNever, viewModel.ConnectivityText);
        viewModel.UpdateFromSyncResult(new SyncResult { Success = true, LastSyncTime = syncedAt });
        // The expected stamp is the UTC time converted to local time and formatted invariantly, so
        // the test holds in any machine time zone.
        var syncedText = syncedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        Assert.Contains(syncedText, viewModel.ConnectivityText);

        viewModel.SetCloudReachable(true);
        Assert.StartsWith(texts.ConnectivityOnline, viewModel.ConnectivityText);
        Assert.DoesNotContain(syncedText, viewModel.ConnectivityText);
        viewModel.SetCloudReachable(false);
        Assert.StartsWith(texts.ConnectivityOffline, viewModel.ConnectivityText);
    }
}
