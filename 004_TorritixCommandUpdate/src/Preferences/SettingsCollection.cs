using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Xml.Linq;

namespace Torritix.CommandUpdate.Preferences
{
    /// <summary>
    /// Named setting values as kept in the settings file, in export files and in policy files:
    /// <code>
    /// &lt;SettingsCollection DocType="Settings" DocVersion="1.0"&gt;
    ///   &lt;Setting Name="LoggingPath" Type="System.String"&gt;C:\Logs&lt;/Setting&gt;
    ///   &lt;Setting Name="HiddenUpdatesList" Type="SettingsObject" /&gt;
    /// &lt;/SettingsCollection&gt;
    /// </code>
    /// Values are held as their serialized text; an empty value has the type SettingsObject.
    /// </summary>
    public class SettingsCollection
    {
        private const string RootElement = "SettingsCollection";
        private const string SettingElement = "Setting";
        private const string NameAttribute = "Name";
        private const string TypeAttribute = "Type";
        private const string EmptyType = "SettingsObject";

        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

        public SettingsCollection()
        {
            DocType = "Settings";
            DocVersion = "1.0";
        }

        public string DocType { get; set; }

        public string DocVersion { get; set; }

        public int Count { get { return _settings.Count; } }

        public IEnumerable<string> Keys { get { return new List<string>(_settings.Keys); } }

        /// <summary>
        /// Gets the value of a setting (null when absent) or adds or replaces it.
        /// </summary>
        public object this[string name]
        {
            get
            {
                object value;
                return _settings.TryGetValue(name, out value) ? value : null;
            }
            set { _settings[name] = value; }
        }

        public bool Contains(string name)
        {
            return _settings.ContainsKey(name);
        }

        public void Remove(string name)
        {
            _settings.Remove(name);
        }

        /// <summary>
        /// Returns a setting converted to <typeparamref name="T"/> (from its text when it is held
        /// as text), or the default of T when the setting is absent.
        /// </summary>
        public T ValueAs<T>(string name)
        {
            object value = this[name];
            if (value == null || value is T)
            {
                return (T)value;
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Replaces the content with the settings of the given XML.
        /// </summary>
        public void ImportFromXml(string xml)
        {
            XElement root = XDocument.Parse(xml).Root;
            if (root == null || root.Name.LocalName != RootElement)
            {
                throw new FormatException("The document is not a settings collection.");
            }

            _settings.Clear();
            DocType = (string)root.Attribute("DocType");
            DocVersion = (string)root.Attribute("DocVersion");
            foreach (XElement setting in root.Elements(SettingElement))
            {
                string name = (string)setting.Attribute(NameAttribute);
                if (!string.IsNullOrEmpty(name))
                {
                    _settings[name] = setting.Value;
                }
            }
        }

        /// <summary>
        /// Returns the collection as an XML document whose declaration names <paramref name="encoding"/>.
        /// </summary>
        public string ExportToXml(Encoding encoding)
        {
            XElement root = new XElement(RootElement,
                new XAttribute("DocType", DocType ?? string.Empty),
                new XAttribute("DocVersion", DocVersion ?? string.Empty));
            foreach (KeyValuePair<string, object> setting in _settings)
            {
                string text = Convert.ToString(setting.Value, CultureInfo.InvariantCulture);
                string type = string.IsNullOrEmpty(text) ? EmptyType : setting.Value.GetType().FullName;
                root.Add(new XElement(SettingElement, new XAttribute(NameAttribute, setting.Key), new XAttribute(TypeAttribute, type), text));
            }
            return "<?xml version=\"1.0\" encoding=\"" + encoding.WebName + "\"?>\n" + root.ToString();
        }
    }
}
