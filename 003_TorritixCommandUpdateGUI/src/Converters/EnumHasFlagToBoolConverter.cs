/*
 * Tests whether an enum value has every bit of the enum given as ConverterParameter set, and
 * returns TrueResult or FalseResult. Any failure, such as a null value, a parameter that is not an
 * enum, or mismatched enum types, counts as false. Swap the two results in XAML to invert the
 * test.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(Enum), typeof(bool))]
    public class EnumHasFlagToBoolConverter : MarkupExtension, IValueConverter
    {
        public bool TrueResult { get; set; }
        public bool FalseResult { get; set; }

        public EnumHasFlagToBoolConverter()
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
                // HasFlag is true when all bits of the parameter are set, so a parameter of zero
                // always matches. The parameter must be a real enum value, for example x:Static; a
                // plain string parameter fails the cast.
                result = ((Enum)value).HasFlag((Enum)parameter);
            }
            catch (Exception) { }

            return result ? TrueResult : FalseResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
