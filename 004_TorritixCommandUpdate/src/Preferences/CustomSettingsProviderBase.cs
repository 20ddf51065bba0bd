using System.Collections.Specialized;
using System.Configuration;
using System.Security;

namespace Torritix.CommandUpdate.Preferences
{
    /// <summary>
    /// Defines an abstract class used by custom settings provider classes.
    /// </summary>
    public class CustomSettingsProviderBase : SettingsProvider, IApplicationSettingsProvider
    {
        /// <summary>
        /// Reference to the application name.
        /// </summary>
        protected string _appName = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Guards Initialize so the base runs only once, since ProviderBase.Initialize throws
        /// InvalidOperationException on a second call.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Attempts to Decrypt specified string data.
        /// </summary>
        /// <param name="data">Specifies the input data to attempt to decrypt.</param>
        /// <returns>Returns the decrypted data or the inpute string data.</returns>
        protected static string TryDecrypt(string data)
        {
            Cryptor cryptor = new Cryptor("SETTINGS_KEY_PLACEHOLDER", true);
            // Any failure returns the input unchanged, so values stored without encryption still
            // load. For example, "abc" has odd length, fails hex decoding and comes back as "abc".
            try { return cryptor.DecryptText(data); } catch { return data; }
        }

        /// <summary>
        /// Attempts to Encrypt specified string data.
        /// </summary>
        /// <param name="data">Specifies the input data to attempt to encrypt.</param>
        /// <returns>Returns the encrypted data or the inpute string data.</returns>
        protected static string TryEncrypt(string data)
        {
            Cryptor cryptor = new Cryptor("SETTINGS_KEY_PLACEHOLDER", true);
            // On failure the value is stored as given. An empty string always lands here because
            // EncryptText rejects it.
            try { return cryptor.EncryptText(data); } catch { return data; }
        }

        /// <summary>
        /// Gets or sets the application name.
        /// </summary>
        public override string ApplicationName
        {
            get
            {
                return _appName;
            }
            set
            {
                // Null or empty is ignored, so the name keeps its random GUID default.
                if (value != null && value.Length > 0)
                {
                    _appName = value;
                }

            }
        }

        /// <summary>
        /// Initializes the settings provider.
        /// </summary>
        public override void Initialize(string name, NameValueCollection col)
        {
            if (!_isInitialized)
            {
                // The name argument is replaced with ApplicationName.
                base.Initialize(this.ApplicationName, col);
                _isInitialized = true;
            }
        }

        /// <summary>
        /// The base stores nothing; subclasses override this and LoadSetting to keep values.
        /// </summary>
        internal virtual void SaveSetting(string name, object value)
        {
        }

        /// <summary>
        /// Sets the value of the specified settings property
        /// </summary>
        /// <param name="context">A context instance for a user setting property that the application saves to the data source. </param>
        /// <param name="propvals">Collection of the setting properties </param>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection propvals)
        {
            foreach (SettingsPropertyValue settingsPropertyValue in propvals)
            {
                // Only changed, non-null, user-scoped values are saved. The scope check throws for
                // a setting marked with both scopes or neither.
                if (settingsPropertyValue.IsDirty && settingsPropertyValue.SerializedValue != null && (!this.IsApplicationScoped(settingsPropertyValue.Property)))
                {
                    // Matches any name containing "password" in any case, such as "ProxyPassword".
                    // The same test picks which values are decrypted on load.
                    if (settingsPropertyValue.Name.ToLower().Contains("password"))
                    {
                        // Replaces SerializedValue on the item in the passed collection itself.
                        settingsPropertyValue.SerializedValue = TryEncrypt(settingsPropertyValue.SerializedValue.ToString());
                    }
                    SaveSetting(settingsPropertyValue.Name, settingsPropertyValue.SerializedValue);
                }
            }
        }

        internal virtual object LoadSetting(string name, object defaultValue)
        {
            return defaultValue;
        }

        /// <summary>
        /// Retrieves the current values of the specified group of properties.
        /// </summary>
        /// <param name="context">A context instance for a user setting that exposes the properties </param>
        /// <param name="props">A collection of setting properties that need values returned</param>
        /// <returns> A collection of setting values</returns>
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection props)
        {
            SettingsPropertyValueCollection col = new SettingsPropertyValueCollection();
            SettingsPropertyValue propValue;
            string data;

            // iterate over the passed collection of properties
            foreach (SettingsProperty property in props)
            {
                propValue = new SettingsPropertyValue(property);

                // Anything that is not a string becomes null.
                data = (this.LoadSetting(property.Name, null)) as string;

                if (data != null && property.Name.ToLower().Contains("password"))
                {
                    data = TryDecrypt(data);
                }

                propValue.SerializedValue = data;
                // Marked clean so loaded values are not written back by the next save unless
                // changed.
                propValue.IsDirty = false;

                col.Add(propValue); // add to the collection in memory
            }
            return col;
        }

        /// <summary>
        /// Determines if the specified properties is application scope.
        /// </summary>
        protected bool IsApplicationScoped(SettingsProperty prop)
        {
            return HasSettingScope(prop, typeof(ApplicationScopedSettingAttribute));
        }

        /// <summary>
        /// Determines if the specified properties is user scope.
        /// </summary>
        protected bool IsUserScoped(SettingsProperty prop)
        {
            return HasSettingScope(prop, typeof(UserScopedSettingAttribute));
        }

        /// <summary>
        /// Determines if the specified properties has the specified attribute.
        /// </summary>
        protected bool HasSettingScope(SettingsProperty prop, System.Type attributeType)
        {
            // Both attributes are read whatever attributeType asks for, so every query also
            // validates the scope marking.
            bool isApplicationScoped = (!(prop.Attributes[typeof(ApplicationScopedSettingAttribute)] == null));
            bool isUserScoped = (!(prop.Attributes[typeof(UserScopedSettingAttribute)] == null));
            if (isUserScoped)
            {
                if (isApplicationScoped)
                {
                    throw new ConfigurationErrorsException("Can't mark a setting as User and Application-scoped: " + prop.Name);
                }
            }

            if (!isUserScoped && !isApplicationScoped)
            {
                throw new ConfigurationErrorsException("Must mark a setting as User or Application-scoped: " + prop.Name);
            }

            if (attributeType == typeof(ApplicationScopedSettingAttribute))
            {
                return isApplicationScoped;
            }

            if (attributeType == typeof(UserScopedSettingAttribute))
            {
                return isUserScoped;
            }

            // Any other attribute type gives false, but only after validation has passed.
            return false;
        }

        /// <summary>
        /// Returns the collection of setting property values for the specified application instance and settings property group.
        /// </summary>
        public virtual SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty prop)
        {
            // Null means no earlier-version value exists.
            return null;
        }

        /// <summary>
        /// Resets a user's settings to the default values.
        /// </summary>
        public virtual void Reset(SettingsContext context)
        {
        }

        /// <summary>
        /// Updates application settings for earlier product versions.
        /// </summary>
        public virtual void Upgrade(SettingsContext context, SettingsPropertyCollection properties)
        {
        }
    }
}
