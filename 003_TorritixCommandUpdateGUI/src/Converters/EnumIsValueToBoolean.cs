/*
 * Two-way converter for a group of choices bound to one enum property. Convert reports whether the
 * property equals ConverterParameter. ConvertBack writes the parameter back only when the bool is
 * true, so clearing one choice does not overwrite the value set by the newly selected one.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(Enum), typeof(bool))]
    public class EnumIsValueToBoolean : MarkupExtension, IValueConverter
    {
        public bool TrueResult { get; set; }
        public bool FalseResult { get; set; }

        public EnumIsValueToBoolean()
        {
            TrueResult = true;
            FalseResult = false;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            try
            {
                // As in the visibility version, the parameter must be of the same enum type to
                // match; a plain string never does.
                result = value.Equals(parameter);
            }
            catch (Exception) { }

            return result ? TrueResult : FalseResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This checks for true whatever TrueResult is set to. If the results are swapped,
            // ConvertBack still reacts only to true.
            if (!value.Equals(true))
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            return parameter;
        }

        #endregion
    }
}
