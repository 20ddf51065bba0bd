/*
 * Maps a bool to one of two strings taken from application resources, and maps those strings back
 * to the bool. Setting ResourceIdTrueResult or ResourceIdFalseResult looks the resource up at once
 * and caches its text. Convert and ConvertBack compare only against that cached text, so a
 * resource that changes later is not picked up. ProvideValue returns the instance itself, so the
 * converter can be declared inline in XAML with its resource IDs set as markup properties.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;


namespace Torritix.CommandUpdate.GUI.Converters {
    [ValueConversion(typeof(bool), typeof(string))]
    public class BooleanToResourceStringConverter : MarkupExtension, IValueConverter {
        string _resourceIdTrueResult = String.Empty;
        string _textTrueResult = String.Empty;
        string _resourceIdFalseResult = String.Empty;
        string _textFalseResult = String.Empty;
        public BooleanToResourceStringConverter() {
            ResourceIdTrueResult = String.Empty;
            ResourceIdFalseResult = String.Empty;
        }

        public string ResourceIdTrueResult {
            get {
                return _resourceIdTrueResult;
            }

            set {
                _resourceIdTrueResult = value;
                // TryFindResource returns null when the key is missing, and "as string" gives null
                // for a non-string resource, so the cached text can be null.
                _textTrueResult = System.Windows.Application.Current.TryFindResource(value) as string;
            }
        }

        public string ResourceIdFalseResult {
            get {
                return _resourceIdFalseResult;
            }

            set {
                _resourceIdFalseResult = value;
                _textFalseResult = System.Windows.Application.Current.TryFindResource(value) as string;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            string result = String.Empty;
            try {
                // A null or non-bool value throws on this cast; the catch leaves the result as an
                // empty string.
                bool b = (bool)value;
                result = (b) ? _textTrueResult : _textFalseResult;
            }
            catch (Exception) {
                // ignore failure to convert
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // DoNothing leaves the bound source unchanged when the text matches neither cached
            // string.
            object result = Binding.DoNothing;
            try {
                string s = (string)value;
                if (!String.IsNullOrEmpty(s)) {
                    if (s == _textTrueResult) {
                        result = true;
                    }
                    // Both checks run, so if the true and false texts are equal, the result is
                    // false.
                    if (s == _textFalseResult) {
                        result = false;
                    }
                }
            }
            catch (Exception) {
                // ignore failure to convert
            }
            return result;
        }


        public override object ProvideValue(IServiceProvider serviceProvider) {
            return this;
        }
    }
}
