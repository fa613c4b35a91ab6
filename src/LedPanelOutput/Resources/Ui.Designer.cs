namespace LedPanelOutput.Resources {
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
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute(Justification = "Auto-generated from string resources")]
        private class GeneratedLocalizerForUiIS : GeneratedLocalizerForUiBase, IGeneratedLocalizerForUi {
            protected override System.Collections.Generic.Dictionary<string, string> InitializeLookupResources() {
				return new(){{"AppTitle","LED birting"},{"FooterCountdown","Skyggna {current} af {total} — {seconds} sek"},{"FooterNoScene","Engin virk sena"},{"MissingAssetsPath","Slóð á efnismöppu vantar (--assets-path). LED birting er ræst af LED auglýsingastjórnun."},};
            }
            public string AppTitle {
                get {
                    return "LED birting";
                }
            }
            
            public string FooterCountdown(int current, int total, int seconds) {
                return $"Skyggna {current} af {total} — {seconds} sek";
            }
            
            public string FooterNoScene {
                get {
                    return "Engin virk sena";
                }
            }
            
            public string MissingAssetsPath {
                get {
                    return "Slóð á efnismöppu vantar (--assets-path). LED birting er ræst af LED auglýsingastjórnun.";
                }
            }
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute(Justification = "Auto-generated from string resources")]
        private class GeneratedLocalizerForUiNeutral : GeneratedLocalizerForUiBase, IGeneratedLocalizerForUi {
            protected override System.Collections.Generic.Dictionary<string, string> InitializeLookupResources() {
				return new(){{"AppTitle","LED output"},{"FooterCountdown","Slide {current} of {total} — {seconds} s"},{"FooterNoScene","No active scene"},{"MissingAssetsPath","The assets folder is missing (--assets-path). LED output is started by the LED panel display client."},};
            }
            public string AppTitle {
                get {
                    return "LED output";
                }
            }
            
            public string FooterCountdown(int current, int total, int seconds) {
                return $"Slide {current} of {total} — {seconds} s";
            }
            
            public string FooterNoScene {
                get {
                    return "No active scene";
                }
            }
            
            public string MissingAssetsPath {
                get {
                    return "The assets folder is missing (--assets-path). LED output is started by the LED panel display client.";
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
        
        public static string AppTitle {
            get {
                return Current.AppTitle;
            }
        }
        
        public static string FooterCountdown(int current, int total, int seconds) {
            return Current.FooterCountdown(current, total, seconds);
        }
        
        public static string FooterNoScene {
            get {
                return Current.FooterNoScene;
            }
        }
        
        public static string MissingAssetsPath {
            get {
                return Current.MissingAssetsPath;
            }
        }

        public interface IGeneratedLocalizerForUi {
            string GetString(string name, params object[] args);
            string AppTitle {
                get;
            }
            
            string FooterCountdown(int current, int total, int seconds);

            string FooterNoScene {
                get;
            }
            
            string MissingAssetsPath {
                get;
            }
        }
    }
}
