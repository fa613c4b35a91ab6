/*
 * A WPF setup dialog that collects a server URL, a pairing code or API key, a location id and a UI
 * language, then saves them under the config base path. The constructor fills the fields from
 * configuration and applies the configured culture. Checking a language radio re-applies the
 * culture and rewrites every label. Saving checks the URL, then either redeems the pairing code
 * over HTTP for a key and location or requires a real typed key. Only after settings and culture
 * are saved does the dialog return true.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using LedPanelDisplay.Configuration;
using LedPanelDisplay.Models;
using LedPanelDisplay.Resources;
using Microsoft.Extensions.Configuration;
using Status.Client;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace LedPanelDisplay;

public partial class InitialSetupWindow : Window
{
    private readonly string _configBase;
    /// <summary>
    /// True only while the constructor sets the radios; the language handler returns early whenever
    /// it is set.
    /// </summary>
    private readonly bool _suppressLanguageChange;

    /// <summary>
    /// Used to write the outgoing pairing request with camelCase property names.
    /// </summary>
    private static readonly JsonSerializerOptions CamelCaseSerializer = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Used to read the pairing response whatever casing the server uses.
    /// </summary>
    private static readonly JsonSerializerOptions CaseInsensitiveSerializer = new()
    {
        PropertyNameCaseInsensitive = true
    };

    public InitialSetupWindow(string configBase, IConfiguration configuration)
    {
        InitializeComponent();
        _configBase = configBase;

        // The culture is applied before ApplyUiStrings so the Ui strings come out in that
        // language.
        var culture = ClientUiCulture.FromConfiguration(configuration);
        ClientUiCulture.Apply(culture);
        ApplyUiStrings();

        _suppressLanguageChange = true;
        LanguageIsRadio.IsChecked = ClientUiCulture.IsIcelandic(culture);
        LanguageEnRadio.IsChecked = !ClientUiCulture.IsIcelandic(culture);
        _suppressLanguageChange = false;

        LanguageIsRadio.Checked += LanguageRadio_Checked;
        LanguageEnRadio.Checked += LanguageRadio_Checked;

        var baseUrl = configuration["ApiSettings:BaseUrl"];
        BaseUrlBox.Text = string.IsNullOrWhiteSpace(baseUrl) ? "https://display-server.example" : baseUrl.Trim();

        var savedKey = configuration["ApiSettings:ApiKey"];
        // A missing or placeholder key is shown as empty, so the user must supply a code or a real
        // key.
        ApiKeyBox.Text = ClientSetup.IsMissingOrPlaceholderApiKey(savedKey) ? "" : savedKey!.Trim();

        LocationIdBox.Text = configuration["LocalSettings:LocationId"] ?? "";
    }

    private void ApplyUiStrings()
    {
        Title = Ui.SetupWindowTitle;
        HeadingText.Text = Ui.SetupHeading;
        IntroText.Text = Ui.SetupIntro;
        PairingCodeLabel.Text = Ui.SetupPairingCode;
        PairingCodeBox.ToolTip = Ui.SetupPairingCodeTooltip;
        PairingCodeHelp.Text = Ui.SetupPairingCodeHelp;
        ApiKeyLabel.Text = Ui.SetupApiKey;
        ApiKeyBox.ToolTip = Ui.SetupApiKeyTooltip;
        LocationIdLabel.Text = Ui.SetupLocationId;
        LocationIdBox.ToolTip = Ui.SetupLocationIdTooltip;
        LocationIdHelp.Text = Ui.SetupLocationIdHelp;
        LanguageLabel.Text = Ui.LanguageLabel;
        LanguageIsRadio.Content = Ui.LanguageIs;
        LanguageEnRadio.Content = Ui.LanguageEn;
        AdvancedExpander.Header = Ui.SetupAdvanced;
        ServerUrlLabel.Text = Ui.SetupServerUrl;
        ServerUrlHelp.Text = Ui.SetupServerUrlHelp;
        CancelButton.Content = Ui.SetupCancel;
        SaveButton.Content = Ui.SetupSaveContinue;
    }

    private void LanguageRadio_Checked(object sender, RoutedEventArgs e)
    {
        if (_suppressLanguageChange) return;
        // Checked fires on the radio just selected, so the Icelandic radio's state alone decides
        // the culture.
        ClientUiCulture.Apply(LanguageIsRadio.IsChecked == true ? "is-IS" : "en-US");
        ApplyUiStrings();
    }

    private async void Save_Click(object sender, RoutedEventArgs e)
    {
        ApiKeyError.Visibility = Visibility.Collapsed;
        StatusText.Text = "";

        var baseUrl = BaseUrlBox.Text?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(baseUrl))
            baseUrl = "https://display-server.example";

        if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out var uri) ||
            (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            StatusText.Text = Ui.SetupInvalidUrl;
            return;
        }

        var pairingCode = PairingCodeBox.Text?.Trim() ?? "";
        var apiKey = ApiKeyBox.Text?.Trim() ?? "";
        var locationId = LocationIdBox.Text?.Trim() ?? "";

        // Disabling the button stops a second submit during the await; the finally block
        // re-enables it on every return path and on exceptions.
        SaveButton.IsEnabled = false;
        try
        {
            // A pairing code wins over a typed key; the server's key replaces it, and the typed
            // location id is kept when the server returns none.
            if (!string.IsNullOrEmpty(pairingCode))
            {
                var paired = await RedeemPairingCodeAsync(baseUrl, pairingCode);
                if (paired == null)
                {
                    StatusText.Text = Ui.SetupPairingFailed(baseUrl);
                    return;
                }

                apiKey = paired.ApiKey;
                locationId = paired.LocationId ?? locationId;
            }
            else if (ClientSetup.IsMissingOrPlaceholderApiKey(apiKey))
            {
                ApiKeyError.Text = Ui.SetupCodeOrKeyRequired;
                ApiKeyError.Visibility = Visibility.Visible;
                PairingCodeBox.Focus();
                return;
            }

            var culture = LanguageIsRadio.IsChecked == true ? "is-IS" : "en-US";
            // Any exception from saving is caught below and shown as a save failure, and the
            // dialog stays open.
            ClientSetup.SaveSettings(_configBase, baseUrl, apiKey, locationId);
            ClientUiCulture.Save(_configBase, culture);
            ClientUiCulture.Apply(culture);

            MessageBox.Show(this, Ui.SetupCompleteHowToStart, Ui.SetupWindowTitle, MessageBoxButton.OK,
                MessageBoxImage.Information);
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            StatusText.Text = Ui.SetupSaveFailed(ex.Message);
        }
        finally
        {
            SaveButton.IsEnabled = true;
        }
    }

    private static async Task<ClientPairingResult?> RedeemPairingCodeAsync(string baseUrl, string code)
    {
        var endpoint = baseUrl.TrimEnd('/') + "/";
        using var http = new HttpClient { BaseAddress = new Uri(endpoint), Timeout = TimeSpan.FromSeconds(15) };
        var request = new ClientPairingRedeemRequest
        {
            Code = code,
            MachineName = ClientHostIdentity.GetMachineName(),
            MacAddress = ClientHostIdentity.GetPrimaryMacAddress()
        };

        var json = JsonSerializer.Serialize(request, CamelCaseSerializer);
        using var content = new StringContent(json, Encoding.UTF8, "application/json");
        // A non-success status gives null, which the caller reports as a pairing failure. Network
        // errors and timeouts throw instead and reach Save_Click's catch.
        var response = await http.PostAsync("api/client/pair", content);
        if (!response.IsSuccessStatusCode)
            return null;

        var body = await response.Content.ReadAsStringAsync();
        // A JSON "null" body also yields null; a body that is not valid JSON throws.
        return JsonSerializer.Deserialize<ClientPairingResult>(body, CaseInsensitiveSerializer);
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult to false ends a modal ShowDialog with a false result.
        DialogResult = false;
        Close();
    }
}
