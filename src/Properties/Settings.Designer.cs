using System;
using System.Linq;

namespace MotorolaXRSeriesReader.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase, ValviVik.ATR.Hardware.ISettingsHelper, ValviVik.ATR.Hardware.IProvideSettingsChoices {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int Gain {
            get {
                return ((int)(this["Gain"]));
            }
            set {
                this["Gain"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10.2.2.101")]
        public string IpAddress {
            get {
                return ((string)(this["IpAddress"]));
            }
            set {
                this["IpAddress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int RequestTimeout {
            get {
                return ((int)(this["RequestTimeout"]));
            }
            set {
                this["RequestTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("admin")]
        public string UserName {
            get {
                return ((string)(this["UserName"]));
            }
            set {
                this["UserName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("admin")]
        public string Password {
            get {
                return ((string)(this["Password"]));
            }
            set {
                this["Password"] = value;
            }
        }

		private static System.Collections.Generic.List<string> _browsables;

		private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }

		public global::System.Configuration.ApplicationSettingsBase GetDefaultSettings(Type machineType) {
			return Settings.Default;
		}

		public global::System.Configuration.ApplicationSettingsBase GetCribSettings(int crib, Type machineType) {
			return Settings.Default;
		}

		public bool IsBrowsable(string propertyName) {
			return true;
		}

		public bool IsMasked(string propertyName) {
			return string.Equals(propertyName, "Password", StringComparison.InvariantCultureIgnoreCase);
		}

		private static System.Collections.Generic.List<string> BrowsableProperties() {
			if (_browsables == null) {
				_browsables = new System.Collections.Generic.List<string>();
			}
			return _browsables;
		}

		public System.Collections.Generic.IEnumerable<string> GetAllCategories() {
			return new System.Collections.Generic.List<string>(new[] { this.GetCategory(null) });
		}

		public string GetCategory(string propertyName) {
			return "Motorola XR Series RFID Reader";
		}

		public bool IsVisibleCentrally(string propertyName) {
			return IsBrowsable(propertyName);
		}

		public System.Collections.Generic.IEnumerable<ValviVik.ATR.Hardware.SettingChoice> GetChoices(string propertyName) {
            if (String.Equals(propertyName, "GAIN", StringComparison.CurrentCultureIgnoreCase)) {
                for (int gain = 0; gain <= 100; gain++) {
                    yield return new ValviVik.ATR.Hardware.SettingChoice { Value = gain, ValueDisplay = gain.ToString() };
                }
            }
        }

        private static readonly string[] _readOnly = new[] {
            "Gain",
            "IpAddress"
        };

        public bool IsReadOnly(string propertyName) {
            return _readOnly.Any(r => string.Equals(r, propertyName, StringComparison.InvariantCultureIgnoreCase));
        }

        public Nullable<int> GetCribType() {
			return -1;
        }
    }
}
