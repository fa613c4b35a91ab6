namespace LedPanelDisplay.Resources {
    using System;
    
    
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "Auto-generated from string resources")]
    public static class Ui {

        private static IGeneratedLocalizerForUi InitializeLocalizerFor(string locale) {
            if (locale == "IS") {
                return new GeneratedLocalizerForUiIS();
            }
            return new GeneratedLocalizerForUiNeutral();
        }

        private static readonly Lazy<IGeneratedLocalizerForUi> _neutral = new Lazy<IGeneratedLocalizerForUi>(() => {
                return InitializeLocalizerFor("Neutral");
            });
        private static readonly Lazy<IGeneratedLocalizerForUi> _is = new Lazy<IGeneratedLocalizerForUi>(() => {
                return InitializeLocalizerFor("IS");
            });
        
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute(Justification = "Auto-generated from string resources")]
        private abstract class GeneratedLocalizerForUiBase {

            private readonly System.Lazy<System.Collections.Generic.Dictionary<string, string>> lookup;

            protected GeneratedLocalizerForUiBase() {
                this.lookup = new(() => {
                    return this.InitializeLookupResources();
                });
            }

            protected System.Collections.Generic.Dictionary<string, string> Lookup {
                get {
                    return this.lookup.Value;
                }
            }

            protected abstract System.Collections.Generic.Dictionary<string, string> InitializeLookupResources();

            public string GetString(string name, params object[] args) {
                if (this.lookup.Value.ContainsKey(name)) {
                    string resourceFormat = this.lookup.Value[name];
                    if (args != null && args.Length > 0) {
                        // Placeholders are named ("{when}"), so args fill them in order of appearance.
                        var next = 0;
                        return System.Text.RegularExpressions.Regex.Replace(resourceFormat, @"\{[A-Za-z]\w*\}",
                            m => next < args.Length ? System.Convert.ToString(args[next++]) ?? "" : m.Value);
                    }
                    else {
                        return resourceFormat;
                    }
                }
                else {
                    throw new System.ArgumentException("Lookup value " + name + " is not found in localized resources in Ui");
                }
            }

            public string GetStringOrEmpty(string name, params object[] args) {
                try {
                    return this.GetString(name, args);
                }
                catch (System.ArgumentException) {
                    return "";
                }
            }
            
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute(Justification = "Auto-generated from string resources")]
        private class GeneratedLocalizerForUiIS : GeneratedLocalizerForUiBase, IGeneratedLocalizerForUi {
            protected override System.Collections.Generic.Dictionary<string, string> InitializeLookupResources() {
				return new(){{"AppTitle","LED auglýsingastjórnun"},{"ConnectivityLastSuccess","Síðasta tenging: {when}"},{"ConnectivityOffline","Ótengt — spilar úr staðbundnu skyndiminni"},{"ConnectivityOnline","Tengt þjóni"},{"LanguageEn","EN"},{"LanguageIs","IS"},{"LanguageLabel","Tungumál:"},{"LanguageToggleTooltip","Skipta um tungumál"},{"MainExit","Hætta"},{"MainFaster","Hraðara"},{"MainHideAds","Fela efni"},{"MainInterval","Bil:"},{"MainIterations","Ítranir:"},{"MainLastOutputStart","Síðasta ræsing birtingar:"},{"MainNormal","Venjulegt"},{"MainSecondsSuffix"," sek"},{"MainSlower","Hægara"},{"MainSponsoredSlot","Styrktaraðili"},{"MainSyncing","Samstillir..."},{"MainSyncNow","Samstilla núna"},{"MainTestMode","Prufuhamur"},{"MetricsHandles","Handföng {current} / {threshold}"},{"MetricsMemory","Minni {current} / {threshold}"},{"MetricsMemoryMb","{value} MB"},{"MetricsNa","—"},{"MetricsRestartingIn","Endurræsir eftir {time}"},{"MetricsRestartingInUnknown","Endurræsir eftir —"},{"MetricsRestartingNow","Endurræsir núna"},{"MetricsTimerNa","Tími á ekki við"},{"MetricsUnitHours"," klst"},{"MetricsUnitMinutes"," mín"},{"MetricsUnitSeconds"," sek"},{"RestartReasonHandleCount","handle-fjöldi {count} fer yfir {threshold}"},{"RestartReasonHandleThreshold","handföng_mörk"},{"RestartReasonMemory","minni {mb} MB fer yfir {threshold} MB"},{"RestartReasonMemoryThreshold","minnis_mörk"},{"RestartReasonRecovery","endurheimt"},{"RestartReasonRecoverySuffix"," (endurheimt)"},{"RestartReasonStart","ræsing"},{"RestartReasonTimer","endurræsingarbil"},{"RestartReasonUnspecified","ótilgreint"},{"SetupAdvanced","Ítarlegt"},{"SetupApiKey","API-lykill"},{"SetupApiKeyRequired","API-lykill er nauðsynlegur."},{"SetupApiKeyTooltip","Límdu API-lykilinn af stjórnunarsíðu félagsins"},{"SetupCancel","Hætta við"},{"SetupCodeOrKeyRequired","Sláðu inn pörunarkóða, eða API-lykil undir Ítarlegt."},{"SetupCompleteHowToStart","Uppsetningu lokið. Ræstu LED Panel Display af flýtileiðinni á skjáborðinu þegar þú þarft. Til að hafa það á verkefnastikunni skaltu hægrismella á flýtileiðina (eða tákn forritsins) og velja Festa á verkefnastiku."},{"SetupHeading","Upphafsstilling"},{"SetupIntro","Sláðu inn pörunarkóða af Staðsetningar-síðu félagsins. Kóðinn verður að vera búinn til á þjóninum sem er sýndur hér fyrir neðan."},{"SetupInvalidUrl","Veffang þjóns verður að vera gilt http eða https veffang."},{"SetupLocationId","Staðsetningarauðkenni (valkvætt)"},{"SetupLocationIdHelp","Skildu eftir autt ef félagið hefur aðeins eina birtingarstaðsetningu."},{"SetupLocationIdTooltip","Skildu eftir autt fyrir eina staðsetningu; settu gildi þegar þessi tölva stýrir ákveðinni staðsetningu"},{"SetupPairingCode","Pörunarkóði"},{"SetupPairingCodeHelp","Biddu stjórnanda félagsins að smella á Para þessa tölvu á Staðsetningar-síðunni."},{"SetupPairingCodeTooltip","Einnota kóði frá staðsetningarsíðu → Para þessa tölvu"},{"SetupPairingFailed","Pörunarkóðanum var hafnað af {url}. Hann er ógildur, útrunninn eða gefinn út af öðrum þjóni."},{"SetupSaveContinue","Vista og halda áfram"},{"SetupSaveFailed","Gat ekki vistað stillingar: {error}"},{"SetupServerUrl","Veffang þjóns"},{"SetupServerUrlHelp","Pörunarkóðinn verður að vera búinn til á þessum þjóni."},{"SetupUnpairedMessage","Þessi tölva var afpöruð á þjóninum. Sláðu inn nýjan pörunarkóða af Staðsetningar-síðunni til að halda áfram."},{"SetupUnpairedTitle","LED auglýsingastjórnun — Afpöruð"},{"SetupWindowTitle","LED auglýsingastjórnun — Upphafsstilling"},{"StatusError","Villa: {error}"},{"StatusIdle","Aðgerðarlaus"},{"StatusNever","Aldrei"},{"StatusNoAutoSync","Engin sjálfvirk samstilling (aðeins handvirk)"},{"StatusReady","Tilbúið að samstilla"},{"StatusSyncFailed","Samstilling mistókst: {error}"},{"StatusSyncSuccess","Samstilling tókst"},{"SyncAdsProgress","Samstilli efni... ({processed}/{total})"},{"SyncFetchingActive","Sæki virka senu..."},{"SyncFetchingLocation","Sæki senu fyrir staðsetningu {locationId}..."},{"SyncNoActiveScene","Engin virk sena á þjóni"},{"SyncNoActiveSceneWarning","Þjónninn hefur enga virka senu. Staðbundin virk sena var hreinsuð; birting gæti stöðvast þar til sena er sett."},{"VersionUnknown","óþekkt"},};
            }
            public string AppTitle {
                get {
                    return "LED auglýsingastjórnun";
                }
            }
            
            public string ConnectivityLastSuccess(object when) {
                return $"Síðasta tenging: {when}";
            }
            
            public string ConnectivityOffline {
                get {
                    return "Ótengt — spilar úr staðbundnu skyndiminni";
                }
            }
            
            public string ConnectivityOnline {
                get {
                    return "Tengt þjóni";
                }
            }
            
            public string LanguageEn {
                get {
                    return "EN";
                }
            }
            
            public string LanguageIs {
                get {
                    return "IS";
                }
            }
            
            public string LanguageLabel {
                get {
                    return "Tungumál:";
                }
            }
            
            public string LanguageToggleTooltip {
                get {
                    return "Skipta um tungumál";
                }
            }
            
            public string MainExit {
                get {
                    return "Hætta";
                }
            }
            
            public string MainFaster {
                get {
                    return "Hraðara";
                }
            }
            
            public string MainHideAds {
                get {
                    return "Fela efni";
                }
            }
            
            public string MainInterval {
                get {
                    return "Bil:";
                }
            }
            
            public string MainIterations {
                get {
                    return "Ítranir:";
                }
            }
            
            public string MainLastOutputStart {
                get {
                    return "Síðasta ræsing birtingar:";
                }
            }
            
            public string MainNormal {
                get {
                    return "Venjulegt";
                }
            }
            
            public string MainSecondsSuffix {
                get {
                    return " sek";
                }
            }
            
            public string MainSlower {
                get {
                    return "Hægara";
                }
            }
            
            public string MainSponsoredSlot {
                get {
                    return "Styrktaraðili";
                }
            }
            
            public string MainSyncing {
                get {
                    return "Samstillir...";
                }
            }
            
            public string MainSyncNow {
                get {
                    return "Samstilla núna";
                }
            }
            
            public string MainTestMode {
                get {
                    return "Prufuhamur";
                }
            }
            
            public string MetricsHandles(object current, object threshold) {
                return $"Handföng {current} / {threshold}";
            }
            
            public string MetricsMemory(object current, object threshold) {
                return $"Minni {current} / {threshold}";
            }
            
            public string MetricsMemoryMb(int value) {
                return $"{value} MB";
            }
            
            public string MetricsNa {
                get {
                    return "—";
                }
            }
            
            public string MetricsRestartingIn(object time) {
                return $"Endurræsir eftir {time}";
            }
            
            public string MetricsRestartingInUnknown {
                get {
                    return "Endurræsir eftir —";
                }
            }
            
            public string MetricsRestartingNow {
                get {
                    return "Endurræsir núna";
                }
            }
            
            public string MetricsTimerNa {
                get {
                    return "Tími á ekki við";
                }
            }
            
            public string MetricsUnitHours {
                get {
                    return " klst";
                }
            }
            
            public string MetricsUnitMinutes {
                get {
                    return " mín";
                }
            }
            
            public string MetricsUnitSeconds {
                get {
                    return " sek";
                }
            }
            
            public string RestartReasonHandleCount(int count, int threshold) {
                return $"handle-fjöldi {count} fer yfir {threshold}";
            }
            
            public string RestartReasonHandleThreshold {
                get {
                    return "handföng_mörk";
                }
            }
            
            public string RestartReasonMemory(long mb, long threshold) {
                return $"minni {mb} MB fer yfir {threshold} MB";
            }
            
            public string RestartReasonMemoryThreshold {
                get {
                    return "minnis_mörk";
                }
            }
            
            public string RestartReasonRecovery {
                get {
                    return "endurheimt";
                }
            }
            
            public string RestartReasonRecoverySuffix {
                get {
                    return " (endurheimt)";
                }
            }
            
            public string RestartReasonStart {
                get {
                    return "ræsing";
                }
            }
            
            public string RestartReasonTimer {
                get {
                    return "endurræsingarbil";
                }
            }
            
            public string RestartReasonUnspecified {
                get {
                    return "ótilgreint";
                }
            }
            
            public string SetupAdvanced {
                get {
                    return "Ítarlegt";
                }
            }
            
            public string SetupApiKey {
                get {
                    return "API-lykill";
                }
            }
            
            public string SetupApiKeyRequired {
                get {
                    return "API-lykill er nauðsynlegur.";
                }
            }
            
            public string SetupApiKeyTooltip {
                get {
                    return "Límdu API-lykilinn af stjórnunarsíðu félagsins";
                }
            }
            
            public string SetupCancel {
                get {
                    return "Hætta við";
                }
            }
            
            public string SetupCodeOrKeyRequired {
                get {
                    return "Sláðu inn pörunarkóða, eða API-lykil undir Ítarlegt.";
                }
            }
            
            public string SetupCompleteHowToStart {
                get {
                    return "Uppsetningu lokið. Ræstu LED Panel Display af flýtileiðinni á skjáborðinu þegar þú þarft. Til að hafa það á verkefnastikunni skaltu hægrismella á flýtileiðina (eða tákn forritsins) og velja Festa á verkefnastiku.";
                }
            }
            
            public string SetupHeading {
                get {
                    return "Upphafsstilling";
                }
            }
            
            public string SetupIntro {
                get {
                    return "Sláðu inn pörunarkóða af Staðsetningar-síðu félagsins. Kóðinn verður að vera búinn til á þjóninum sem er sýndur hér fyrir neðan.";
                }
            }
            
            public string SetupInvalidUrl {
                get {
                    return "Veffang þjóns verður að vera gilt http eða https veffang.";
                }
            }
            
            public string SetupLocationId {
                get {
                    return "Staðsetningarauðkenni (valkvætt)";
                }
            }
            
            public string SetupLocationIdHelp {
                get {
                    return "Skildu eftir autt ef félagið hefur aðeins eina birtingarstaðsetningu.";
                }
            }
            
            public string SetupLocationIdTooltip {
                get {
                    return "Skildu eftir autt fyrir eina staðsetningu; settu gildi þegar þessi tölva stýrir ákveðinni staðsetningu";
                }
            }
            
            public string SetupPairingCode {
                get {
                    return "Pörunarkóði";
                }
            }
            
            public string SetupPairingCodeHelp {
                get {
                    return "Biddu stjórnanda félagsins að smella á Para þessa tölvu á Staðsetningar-síðunni.";
                }
            }
            
            public string SetupPairingCodeTooltip {
                get {
                    return "Einnota kóði frá staðsetningarsíðu → Para þessa tölvu";
                }
            }
            
            public string SetupPairingFailed(object url) {
                return $"Pörunarkóðanum var hafnað af {url}. Hann er ógildur, útrunninn eða gefinn út af öðrum þjóni.";
            }
            
            public string SetupSaveContinue {
                get {
                    return "Vista og halda áfram";
                }
            }
            
            public string SetupSaveFailed(object error) {
                return $"Gat ekki vistað stillingar: {error}";
            }
            
            public string SetupServerUrl {
                get {
                    return "Veffang þjóns";
                }
            }
            
            public string SetupServerUrlHelp {
                get {
                    return "Pörunarkóðinn verður að vera búinn til á þessum þjóni.";
                }
            }
            
            public string SetupUnpairedMessage {
                get {
                    return "Þessi tölva var afpöruð á þjóninum. Sláðu inn nýjan pörunarkóða af Staðsetningar-síðunni til að halda áfram.";
                }
            }
            
            public string SetupUnpairedTitle {
                get {
                    return "LED auglýsingastjórnun — Afpöruð";
                }
            }
            
            public string SetupWindowTitle {
                get {
                    return "LED auglýsingastjórnun — Upphafsstilling";
                }
            }
            
            public string StatusError(object error) {
                return $"Villa: {error}";
            }
            
            public string StatusIdle {
                get {
                    return "Aðgerðarlaus";
                }
            }
            
            public string StatusNever {
                get {
                    return "Aldrei";
                }
            }
            
            public string StatusNoAutoSync {
                get {
                    return "Engin sjálfvirk samstilling (aðeins handvirk)";
                }
            }
            
            public string StatusReady {
                get {
                    return "Tilbúið að samstilla";
                }
            }
            
            public string StatusSyncFailed(object error) {
                return $"Samstilling mistókst: {error}";
            }
            
            public string StatusSyncSuccess {
                get {
                    return "Samstilling tókst";
                }
            }
            
            public string SyncAdsProgress(int processed, int total) {
                return $"Samstilli efni... ({processed}/{total})";
            }
            
            public string SyncFetchingActive {
                get {
                    return "Sæki virka senu...";
                }
            }
            
            public string SyncFetchingLocation(object locationId) {
                return $"Sæki senu fyrir staðsetningu {locationId}...";
            }
            
            public string SyncNoActiveScene {
                get {
                    return "Engin virk sena á þjóni";
                }
            }
            
            public string SyncNoActiveSceneWarning {
                get {
                    return "Þjónninn hefur enga virka senu. Staðbundin virk sena var hreinsuð; birting gæti stöðvast þar til sena er sett.";
                }
            }
            
            public string VersionUnknown {
                get {
                    return "óþekkt";
                }
            }
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute(Justification = "Auto-generated from string resources")]
        private class GeneratedLocalizerForUiNeutral : GeneratedLocalizerForUiBase, IGeneratedLocalizerForUi {
            protected override System.Collections.Generic.Dictionary<string, string> InitializeLookupResources() {
				return new(){{"AppTitle","LED Panel Display"},{"ConnectivityLastSuccess","Last success: {when}"},{"ConnectivityOffline","Offline — playing from local cache"},{"ConnectivityOnline","Cloud reachable"},{"LanguageEn","EN"},{"LanguageIs","IS"},{"LanguageLabel","Language:"},{"LanguageToggleTooltip","Switch language"},{"MainExit","Exit"},{"MainFaster","Faster"},{"MainHideAds","Hide ads"},{"MainInterval","Interval:"},{"MainIterations","Iterations:"},{"MainLastOutputStart","Last output start:"},{"MainNormal","Normal"},{"MainSecondsSuffix"," sec"},{"MainSlower","Slower"},{"MainSponsoredSlot","Sponsored"},{"MainSyncing","Syncing..."},{"MainSyncNow","Sync Now"},{"MainTestMode","Test mode"},{"MetricsHandles","Handles {current} / {threshold}"},{"MetricsMemory","Memory {current} / {threshold}"},{"MetricsMemoryMb","{value} MB"},{"MetricsNa","N/A"},{"MetricsRestartingIn","Restarting in {time}"},{"MetricsRestartingInUnknown","Restarting in —"},{"MetricsRestartingNow","Restarting now"},{"MetricsTimerNa","Timer NA"},{"MetricsUnitHours","h"},{"MetricsUnitMinutes","m"},{"MetricsUnitSeconds","s"},{"RestartReasonHandleCount","handle count {count} exceeds {threshold}"},{"RestartReasonHandleThreshold","handle_threshold"},{"RestartReasonMemory","memory {mb} MB exceeds {threshold} MB"},{"RestartReasonMemoryThreshold","memory_threshold"},{"RestartReasonRecovery","recovery"},{"RestartReasonRecoverySuffix"," (recovery)"},{"RestartReasonStart","start"},{"RestartReasonTimer","restart_interval"},{"RestartReasonUnspecified","unspecified"},{"SetupAdvanced","Advanced"},{"SetupApiKey","API key"},{"SetupApiKeyRequired","API key is required."},{"SetupApiKeyTooltip","Paste the API key from the club admin page"},{"SetupCancel","Cancel"},{"SetupCodeOrKeyRequired","Enter a pairing code, or an API key under Advanced."},{"SetupCompleteHowToStart","Setup is complete. Start LED Panel Display from the desktop shortcut whenever you need it. To keep it on the taskbar, right-click that shortcut (or the running app icon) and choose Pin to taskbar."},{"SetupHeading","Initial setup"},{"SetupIntro","Enter the pairing code from the club Locations page. The code must be created on the server shown below."},{"SetupInvalidUrl","Server URL must be a valid http or https address."},{"SetupLocationId","Location id (optional)"},{"SetupLocationIdHelp","Leave empty if the club has only one display location."},{"SetupLocationIdTooltip","Leave empty for a single location; set when this PC drives a specific location"},{"SetupPairingCode","Pairing code"},{"SetupPairingCodeHelp","Ask a club admin to click Pair this PC on the Locations page."},{"SetupPairingCodeTooltip","One-time code from Locations → Pair this PC"},{"SetupPairingFailed","That pairing code was rejected by {url}. It is invalid, expired, or was issued by a different server."},{"SetupSaveContinue","Save and continue"},{"SetupSaveFailed","Could not save settings: {error}"},{"SetupServerUrl","Server URL"},{"SetupServerUrlHelp","The pairing code must be created on this server."},{"SetupUnpairedMessage","This PC was unpaired on the server. Enter a new pairing code from the Locations page to continue."},{"SetupUnpairedTitle","LED Panel Display — Unpaired"},{"SetupWindowTitle","LED Panel Display — Initial setup"},{"StatusError","Error: {error}"},{"StatusIdle","Idle"},{"StatusNever","Never"},{"StatusNoAutoSync","No-auto-sync mode (manual sync only)"},{"StatusReady","Ready to sync"},{"StatusSyncFailed","Sync failed: {error}"},{"StatusSyncSuccess","Sync completed successfully"},{"SyncAdsProgress","Syncing ads... ({processed}/{total})"},{"SyncFetchingActive","Fetching active scene..."},{"SyncFetchingLocation","Fetching scene for location {locationId}..."},{"SyncNoActiveScene","No active scene on server"},{"SyncNoActiveSceneWarning","Server has no active scene. Local active scene was cleared; display may stop until a scene is assigned."},{"VersionUnknown","unknown"},};
            }
            public string AppTitle {
                get {
                    return "LED Panel Display";
                }
            }
            
            public string ConnectivityLastSuccess(object when) {
                return $"Last success: {when}";
            }
            
            public string ConnectivityOffline {
                get {
                    return "Offline — playing from local cache";
                }
            }
            
            public string ConnectivityOnline {
                get {
                    return "Cloud reachable";
                }
            }
            
            public string LanguageEn {
                get {
                    return "EN";
                }
            }
            
            public string LanguageIs {
                get {
                    return "IS";
                }
            }
            
            public string LanguageLabel {
                get {
                    return "Language:";
                }
            }
            
            public string LanguageToggleTooltip {
                get {
                    return "Switch language";
                }
            }
            
            public string MainExit {
                get {
                    return "Exit";
                }
            }
            
            public string MainFaster {
                get {
                    return "Faster";
                }
            }
            
            public string MainHideAds {
                get {
                    return "Hide ads";
                }
            }
            
            public string MainInterval {
                get {
                    return "Interval:";
                }
            }
            
            public string MainIterations {
                get {
                    return "Iterations:";
                }
            }
            
            public string MainLastOutputStart {
                get {
                    return "Last output start:";
                }
            }
            
            public string MainNormal {
                get {
                    return "Normal";
                }
            }
            
            public string MainSecondsSuffix {
                get {
                    return " sec";
                }
            }
            
            public string MainSlower {
                get {
                    return "Slower";
                }
            }
            
            public string MainSponsoredSlot {
                get {
                    return "Sponsored";
                }
            }
            
            public string MainSyncing {
                get {
                    return "Syncing...";
                }
            }
            
            public string MainSyncNow {
                get {
                    return "Sync Now";
                }
            }
            
            public string MainTestMode {
                get {
                    return "Test mode";
                }
            }
            
            public string MetricsHandles(object current, object threshold) {
                return $"Handles {current} / {threshold}";
            }
            
            public string MetricsMemory(object current, object threshold) {
                return $"Memory {current} / {threshold}";
            }
            
            public string MetricsMemoryMb(int value) {
                return $"{value} MB";
            }
            
            public string MetricsNa {
                get {
                    return "N/A";
                }
            }
            
            public string MetricsRestartingIn(object time) {
                return $"Restarting in {time}";
            }
            
            public string MetricsRestartingInUnknown {
                get {
                    return "Restarting in —";
                }
            }
            
            public string MetricsRestartingNow {
                get {
                    return "Restarting now";
                }
            }
            
            public string MetricsTimerNa {
                get {
                    return "Timer NA";
                }
            }
            
            public string MetricsUnitHours {
                get {
                    return "h";
                }
            }
            
            public string MetricsUnitMinutes {
                get {
                    return "m";
                }
            }
            
            public string MetricsUnitSeconds {
                get {
                    return "s";
                }
            }
            
            public string RestartReasonHandleCount(int count, int threshold) {
                return $"handle count {count} exceeds {threshold}";
            }
            
            public string RestartReasonHandleThreshold {
                get {
                    return "handle_threshold";
                }
            }
            
            public string RestartReasonMemory(long mb, long threshold) {
                return $"memory {mb} MB exceeds {threshold} MB";
            }
            
            public string RestartReasonMemoryThreshold {
                get {
                    return "memory_threshold";
                }
            }
            
            public string RestartReasonRecovery {
                get {
                    return "recovery";
                }
            }
            
            public string RestartReasonRecoverySuffix {
                get {
                    return " (recovery)";
                }
            }
            
            public string RestartReasonStart {
                get {
                    return "start";
                }
            }
            
            public string RestartReasonTimer {
                get {
                    return "restart_interval";
                }
            }
            
            public string RestartReasonUnspecified {
                get {
                    return "unspecified";
                }
            }
            
            public string SetupAdvanced {
                get {
                    return "Advanced";
                }
            }
            
            public string SetupApiKey {
                get {
                    return "API key";
                }
            }
            
            public string SetupApiKeyRequired {
                get {
                    return "API key is required.";
                }
            }
            
            public string SetupApiKeyTooltip {
                get {
                    return "Paste the API key from the club admin page";
                }
            }
            
            public string SetupCancel {
                get {
                    return "Cancel";
                }
            }
            
            public string SetupCodeOrKeyRequired {
                get {
                    return "Enter a pairing code, or an API key under Advanced.";
                }
            }
            
            public string SetupCompleteHowToStart {
                get {
                    return "Setup is complete. Start LED Panel Display from the desktop shortcut whenever you need it. To keep it on the taskbar, right-click that shortcut (or the running app icon) and choose Pin to taskbar.";
                }
            }
            
            public string SetupHeading {
                get {
                    return "Initial setup";
                }
            }
            
            public string SetupIntro {
                get {
                    return "Enter the pairing code from the club Locations page. The code must be created on the server shown below.";
                }
            }
            
            public string SetupInvalidUrl {
                get {
                    return "Server URL must be a valid http or https address.";
                }
            }
            
            public string SetupLocationId {
                get {
                    return "Location id (optional)";
                }
            }
            
            public string SetupLocationIdHelp {
                get {
                    return "Leave empty if the club has only one display location.";
                }
            }
            
            public string SetupLocationIdTooltip {
                get {
                    return "Leave empty for a single location; set when this PC drives a specific location";
                }
            }
            
            public string SetupPairingCode {
                get {
                    return "Pairing code";
                }
            }
            
            public string SetupPairingCodeHelp {
                get {
                    return "Ask a club admin to click Pair this PC on the Locations page.";
                }
            }
            
            public string SetupPairingCodeTooltip {
                get {
                    return "One-time code from Locations → Pair this PC";
                }
            }
            
            public string SetupPairingFailed(object url) {
                return $"That pairing code was rejected by {url}. It is invalid, expired, or was issued by a different server.";
            }
            
            public string SetupSaveContinue {
                get {
                    return "Save and continue";
                }
            }
            
            public string SetupSaveFailed(object error) {
                return $"Could not save settings: {error}";
            }
            
            public string SetupServerUrl {
                get {
                    return "Server URL";
                }
            }
            
            public string SetupServerUrlHelp {
                get {
                    return "The pairing code must be created on this server.";
                }
            }
            
            public string SetupUnpairedMessage {
                get {
                    return "This PC was unpaired on the server. Enter a new pairing code from the Locations page to continue.";
                }
            }
            
            public string SetupUnpairedTitle {
                get {
                    return "LED Panel Display — Unpaired";
                }
            }
            
            public string SetupWindowTitle {
                get {
                    return "LED Panel Display — Initial setup";
                }
            }
            
            public string StatusError(object error) {
                return $"Error: {error}";
            }
            
            public string StatusIdle {
                get {
                    return "Idle";
                }
            }
            
            public string StatusNever {
                get {
                    return "Never";
                }
            }
            
            public string StatusNoAutoSync {
                get {
                    return "No-auto-sync mode (manual sync only)";
                }
            }
            
            public string StatusReady {
                get {
                    return "Ready to sync";
                }
            }
            
            public string StatusSyncFailed(object error) {
                return $"Sync failed: {error}";
            }
            
            public string StatusSyncSuccess {
                get {
                    return "Sync completed successfully";
                }
            }
            
            public string SyncAdsProgress(int processed, int total) {
                return $"Syncing ads... ({processed}/{total})";
            }
            
            public string SyncFetchingActive {
                get {
                    return "Fetching active scene...";
                }
            }
            
            public string SyncFetchingLocation(object locationId) {
                return $"Fetching scene for location {locationId}...";
            }
            
            public string SyncNoActiveScene {
                get {
                    return "No active scene on server";
                }
            }
            
            public string SyncNoActiveSceneWarning {
                get {
                    return "Server has no active scene. Local active scene was cleared; display may stop until a scene is assigned.";
                }
            }
            
            public string VersionUnknown {
                get {
                    return "unknown";
                }
            }
        }

        private static IGeneratedLocalizerForUi Current {
            get {
                if (global::System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper() == "IS") {
                	return _is.Value;
                }
                return _neutral.Value;
            }
        }
        
        public static IGeneratedLocalizerForUi Neutral {
            get {
                return _neutral.Value;
            }
        }
        
        public static IGeneratedLocalizerForUi IS {
            get {
                return _is.Value;
            }
        }
        
        public static string AppTitle {
            get {
                return Current.AppTitle;
            }
        }
        
        public static string ConnectivityLastSuccess(object when) {
            return Current.ConnectivityLastSuccess(when);
        }
        
        public static string ConnectivityOffline {
            get {
                return Current.ConnectivityOffline;
            }
        }
        
        public static string ConnectivityOnline {
            get {
                return Current.ConnectivityOnline;
            }
        }
        
        public static string LanguageEn {
            get {
                return Current.LanguageEn;
            }
        }
        
        public static string LanguageIs {
            get {
                return Current.LanguageIs;
            }
        }
        
        public static string LanguageLabel {
            get {
                return Current.LanguageLabel;
            }
        }
        
        public static string LanguageToggleTooltip {
            get {
                return Current.LanguageToggleTooltip;
            }
        }
        
        public static string MainExit {
            get {
                return Current.MainExit;
            }
        }
        
        public static string MainFaster {
            get {
                return Current.MainFaster;
            }
        }
        
        public static string MainHideAds {
            get {
                return Current.MainHideAds;
            }
        }
        
        public static string MainInterval {
            get {
                return Current.MainInterval;
            }
        }
        
        public static string MainIterations {
            get {
                return Current.MainIterations;
            }
        }
        
        public static string MainLastOutputStart {
            get {
                return Current.MainLastOutputStart;
            }
        }
        
        public static string MainNormal {
            get {
                return Current.MainNormal;
            }
        }
        
        public static string MainSecondsSuffix {
            get {
                return Current.MainSecondsSuffix;
            }
        }
        
        public static string MainSlower {
            get {
                return Current.MainSlower;
            }
        }
        
        public static string MainSponsoredSlot {
            get {
                return Current.MainSponsoredSlot;
            }
        }
        
        public static string MainSyncing {
            get {
                return Current.MainSyncing;
            }
        }
        
        public static string MainSyncNow {
            get {
                return Current.MainSyncNow;
            }
        }
        
        public static string MainTestMode {
            get {
                return Current.MainTestMode;
            }
        }
        
        public static string MetricsHandles(object current, object threshold) {
            return Current.MetricsHandles(current, threshold);
        }
        
        public static string MetricsMemory(object current, object threshold) {
            return Current.MetricsMemory(current, threshold);
        }
        
        public static string MetricsMemoryMb(int value) {
            return Current.MetricsMemoryMb(value);
        }
        
        public static string MetricsNa {
            get {
                return Current.MetricsNa;
            }
        }
        
        public static string MetricsRestartingIn(object time) {
            return Current.MetricsRestartingIn(time);
        }
        
        public static string MetricsRestartingInUnknown {
            get {
                return Current.MetricsRestartingInUnknown;
            }
        }
        
        public static string MetricsRestartingNow {
            get {
                return Current.MetricsRestartingNow;
            }
        }
        
        public static string MetricsTimerNa {
            get {
                return Current.MetricsTimerNa;
            }
        }
        
        public static string MetricsUnitHours {
            get {
                return Current.MetricsUnitHours;
            }
        }
        
        public static string MetricsUnitMinutes {
            get {
                return Current.MetricsUnitMinutes;
            }
        }
        
        public static string MetricsUnitSeconds {
            get {
                return Current.MetricsUnitSeconds;
            }
        }
        
        public static string RestartReasonHandleCount(int count, int threshold) {
            return Current.RestartReasonHandleCount(count, threshold);
        }
        
        public static string RestartReasonHandleThreshold {
            get {
                return Current.RestartReasonHandleThreshold;
            }
        }
        
        public static string RestartReasonMemory(long mb, long threshold) {
            return Current.RestartReasonMemory(mb, threshold);
        }
        
        public static string RestartReasonMemoryThreshold {
            get {
                return Current.RestartReasonMemoryThreshold;
            }
        }
        
        public static string RestartReasonRecovery {
            get {
                return Current.RestartReasonRecovery;
            }
        }
        
        public static string RestartReasonRecoverySuffix {
            get {
                return Current.RestartReasonRecoverySuffix;
            }
        }
        
        public static string RestartReasonStart {
            get {
                return Current.RestartReasonStart;
            }
        }
        
        public static string RestartReasonTimer {
            get {
                return Current.RestartReasonTimer;
            }
        }
        
        public static string RestartReasonUnspecified {
            get {
                return Current.RestartReasonUnspecified;
            }
        }
        
        public static string SetupAdvanced {
            get {
                return Current.SetupAdvanced;
            }
        }
        
        public static string SetupApiKey {
            get {
                return Current.SetupApiKey;
            }
        }
        
        public static string SetupApiKeyRequired {
            get {
                return Current.SetupApiKeyRequired;
            }
        }
        
        public static string SetupApiKeyTooltip {
            get {
                return Current.SetupApiKeyTooltip;
            }
        }
        
        public static string SetupCancel {
            get {
                return Current.SetupCancel;
            }
        }
        
        public static string SetupCodeOrKeyRequired {
            get {
                return Current.SetupCodeOrKeyRequired;
            }
        }
        
        public static string SetupCompleteHowToStart {
            get {
                return Current.SetupCompleteHowToStart;
            }
        }
        
        public static string SetupHeading {
            get {
                return Current.SetupHeading;
            }
        }
        
        public static string SetupIntro {
            get {
                return Current.SetupIntro;
            }
        }
        
        public static string SetupInvalidUrl {
            get {
                return Current.SetupInvalidUrl;
            }
        }
        
        public static string SetupLocationId {
            get {
                return Current.SetupLocationId;
            }
        }
        
        public static string SetupLocationIdHelp {
            get {
                return Current.SetupLocationIdHelp;
            }
        }
        
        public static string SetupLocationIdTooltip {
            get {
                return Current.SetupLocationIdTooltip;
            }
        }
        
        public static string SetupPairingCode {
            get {
                return Current.SetupPairingCode;
            }
        }
        
        public static string SetupPairingCodeHelp {
            get {
                return Current.SetupPairingCodeHelp;
            }
        }
        
        public static string SetupPairingCodeTooltip {
            get {
                return Current.SetupPairingCodeTooltip;
            }
        }
        
        public static string SetupPairingFailed(object url) {
            return Current.SetupPairingFailed(url);
        }
        
        public static string SetupSaveContinue {
            get {
                return Current.SetupSaveContinue;
            }
        }
        
        public static string SetupSaveFailed(object error) {
            return Current.SetupSaveFailed(error);
        }
        
        public static string SetupServerUrl {
            get {
                return Current.SetupServerUrl;
            }
        }
        
        public static string SetupServerUrlHelp {
            get {
                return Current.SetupServerUrlHelp;
            }
        }
        
        public static string SetupUnpairedMessage {
            get {
                return Current.SetupUnpairedMessage;
            }
        }
        
        public static string SetupUnpairedTitle {
            get {
                return Current.SetupUnpairedTitle;
            }
        }
        
        public static string SetupWindowTitle {
            get {
                return Current.SetupWindowTitle;
            }
        }
        
        public static string StatusError(object error) {
            return Current.StatusError(error);
        }
        
        public static string StatusIdle {
            get {
                return Current.StatusIdle;
            }
        }
        
        public static string StatusNever {
            get {
                return Current.StatusNever;
            }
        }
        
        public static string StatusNoAutoSync {
            get {
                return Current.StatusNoAutoSync;
            }
        }
        
        public static string StatusReady {
            get {
                return Current.StatusReady;
            }
        }
        
        public static string StatusSyncFailed(object error) {
            return Current.StatusSyncFailed(error);
        }
        
        public static string StatusSyncSuccess {
            get {
                return Current.StatusSyncSuccess;
            }
        }
        
        public static string SyncAdsProgress(int processed, int total) {
            return Current.SyncAdsProgress(processed, total);
        }
        
        public static string SyncFetchingActive {
            get {
                return Current.SyncFetchingActive;
            }
        }
        
        public static string SyncFetchingLocation(object locationId) {
            return Current.SyncFetchingLocation(locationId);
        }
        
        public static string SyncNoActiveScene {
            get {
                return Current.SyncNoActiveScene;
            }
        }
        
        public static string SyncNoActiveSceneWarning {
            get {
                return Current.SyncNoActiveSceneWarning;
            }
        }
        
        public static string VersionUnknown {
            get {
                return Current.VersionUnknown;
            }
        }

        public static string Format(string name, params object[] args) {
            if (args is null || args.Length == 0) return name;
            return string.Format(name, args);
        }

        public static string Unescape(string value) {
            return value.Replace("\\", "");
        }

        public static string GetString(string name, params object[] args) {
            return Current.GetString(name, args);
        }

        public static string GetStringOrEmpty(string name, params object[] args) {
            return Current.GetStringOrEmpty(name, args);
        }

        public interface IGeneratedLocalizerForUi {
            string GetString(string name, params object[] args);
            string GetStringOrEmpty(string name, params object[] args);
            string AppTitle {
                get;
            }
            
            string ConnectivityLastSuccess(object when);

            string ConnectivityOffline {
                get;
            }
            
            string ConnectivityOnline {
                get;
            }
            
            string LanguageEn {
                get;
            }
            
            string LanguageIs {
                get;
            }
            
            string LanguageLabel {
                get;
            }
            
            string LanguageToggleTooltip {
                get;
            }
            
            string MainExit {
                get;
            }
            
            string MainFaster {
                get;
            }
            
            string MainHideAds {
                get;
            }
            
            string MainInterval {
                get;
            }
            
            string MainIterations {
                get;
            }
            
            string MainLastOutputStart {
                get;
            }
            
            string MainNormal {
                get;
            }
            
            string MainSecondsSuffix {
                get;
            }
            
            string MainSlower {
                get;
            }
            
            string MainSponsoredSlot {
                get;
            }
            
            string MainSyncing {
                get;
            }
            
            string MainSyncNow {
                get;
            }
            
            string MainTestMode {
                get;
            }
            
            string MetricsHandles(object current, object threshold);

            string MetricsMemory(object current, object threshold);

            string MetricsMemoryMb(int value);

            string MetricsNa {
                get;
            }
            
            string MetricsRestartingIn(object time);

            string MetricsRestartingInUnknown {
                get;
            }
            
            string MetricsRestartingNow {
                get;
            }
            
            string MetricsTimerNa {
                get;
            }
            
            string MetricsUnitHours {
                get;
            }
            
            string MetricsUnitMinutes {
                get;
            }
            
            string MetricsUnitSeconds {
                get;
            }
            
            string RestartReasonHandleCount(int count, int threshold);

            string RestartReasonHandleThreshold {
                get;
            }
            
            string RestartReasonMemory(long mb, long threshold);

            string RestartReasonMemoryThreshold {
                get;
            }
            
            string RestartReasonRecovery {
                get;
            }
            
            string RestartReasonRecoverySuffix {
                get;
            }
            
            string RestartReasonStart {
                get;
            }
            
            string RestartReasonTimer {
                get;
            }
            
            string RestartReasonUnspecified {
                get;
            }
            
            string SetupAdvanced {
                get;
            }
            
            string SetupApiKey {
                get;
            }
            
            string SetupApiKeyRequired {
                get;
            }
            
            string SetupApiKeyTooltip {
                get;
            }
            
            string SetupCancel {
                get;
            }
            
            string SetupCodeOrKeyRequired {
                get;
            }
            
            string SetupCompleteHowToStart {
                get;
            }
            
            string SetupHeading {
                get;
            }
            
            string SetupIntro {
                get;
            }
            
            string SetupInvalidUrl {
                get;
            }
            
            string SetupLocationId {
                get;
            }
            
            string SetupLocationIdHelp {
                get;
            }
            
            string SetupLocationIdTooltip {
                get;
            }
            
            string SetupPairingCode {
                get;
            }
            
            string SetupPairingCodeHelp {
                get;
            }
            
            string SetupPairingCodeTooltip {
                get;
            }
            
            string SetupPairingFailed(object url);

            string SetupSaveContinue {
                get;
            }
            
            string SetupSaveFailed(object error);

            string SetupServerUrl {
                get;
            }
            
            string SetupServerUrlHelp {
                get;
            }
            
            string SetupUnpairedMessage {
                get;
            }
            
            string SetupUnpairedTitle {
                get;
            }
            
            string SetupWindowTitle {
                get;
            }
            
            string StatusError(object error);

            string StatusIdle {
                get;
            }
            
            string StatusNever {
                get;
            }
            
            string StatusNoAutoSync {
                get;
            }
            
            string StatusReady {
                get;
            }
            
            string StatusSyncFailed(object error);

            string StatusSyncSuccess {
                get;
            }
            
            string SyncAdsProgress(int processed, int total);

            string SyncFetchingActive {
                get;
            }
            
            string SyncFetchingLocation(object locationId);

            string SyncNoActiveScene {
                get;
            }
            
            string SyncNoActiveSceneWarning {
                get;
            }
            
            string VersionUnknown {
                get;
            }
        }
    }
}
