using System.Configuration;

namespace Torritix.CommandUpdate.Preferences
{
    /// <summary>
    /// Settings with a stored policy: the policy overrides the saved values each time the
    /// settings are loaded. Base of UserSettings and InternalSettings.
    /// </summary>
    public abstract class PolicySettingsBase : ApplicationSettingsBase, IHasPolicySupport
    {
        public SettingsCollection Policy
        {
            get { return PreferencesSettingsProvider.LoadPolicy(GetType().Name); }
            set { PreferencesSettingsProvider.SavePolicy(GetType().Name, value); }
        }

        public SettingsCollection GetPolicy()
        {
            return Policy;
        }

        public void SetPolicy(SettingsCollection policy)
        {
            Policy = policy;
        }

        /// <summary>
        /// Saves the one setting <paramref name="propertyName"/> if it was changed.
        /// </summary>
        public void Save(string propertyName)
        {
            PreferencesSettingsProvider.SaveOne(this, propertyName);
        }

        protected override void OnSettingsLoaded(object sender, SettingsLoadedEventArgs e)
        {
            base.OnSettingsLoaded(sender, e);
            PreferencesSettingsProvider.ApplyPolicy(this, Policy);
        }
    }
}
