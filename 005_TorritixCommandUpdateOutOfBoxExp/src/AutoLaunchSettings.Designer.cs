namespace Torritix.CommandUpdate.OutOfBoxExperience.Service {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    [global::System.Configuration.SettingsProviderAttribute(typeof(global::Torritix.CommandUpdate.Preferences.PreferencesSettingsProvider))]
    public sealed class AutoLaunchSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static AutoLaunchSettings defaultInstance = ((AutoLaunchSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AutoLaunchSettings())));
        
        public AutoLaunchSettings() {
            this.SettingChanging += new global::System.Configuration.SettingChangingEventHandler(this.OnSettingValueChanging);
            this.PropertyChanged += new global::System.ComponentModel.PropertyChangedEventHandler(this.OnSettingPropertyChangeCommit);
            this.SettingsSaving += new global::System.Configuration.SettingsSavingEventHandler(this.OnSettingsSave);
        }

        private void OnSettingPropertyChangeCommit(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Save settings when there is any change
            try
            {
                this.Save();
            }
            catch (global::System.Exception)
            {
            }
        }

        private void OnSettingValueChanging(object sender, System.Configuration.SettingChangingEventArgs e) {
            object newvalue = e.NewValue;
        }


        private void OnSettingsSave(object sender, System.ComponentModel.CancelEventArgs e) {
        }
        
        public static AutoLaunchSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int StartupCounter {
            get {
                return ((int)(this["StartupCounter"]));
            }
            set {
                this["StartupCounter"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastRebootTimestamp {
            get {
                return ((string)(this["LastRebootTimestamp"]));
            }
            set {
                this["LastRebootTimestamp"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int LaunchCountThreshold {
            get {
                return ((int)(this["LaunchCountThreshold"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsSetupAutoLaunchPending {
            get {
                return ((bool)(this["IsSetupAutoLaunchPending"]));
            }
            set {
                this["IsSetupAutoLaunchPending"] = value;
            }
        }
    }
}
