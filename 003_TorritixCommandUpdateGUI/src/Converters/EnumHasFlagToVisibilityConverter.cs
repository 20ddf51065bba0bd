/*
 * Two converters that choose a Visibility from an enum value: the first tests the flag bits of
 * ConverterParameter, the second tests for equality with it. Both default to Visible on a match
 * and Collapsed otherwise. Any exception counts as no match, so bad input hides the element.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows;
using System.Globalization;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(Enum), typeof(Visibility))]
    public class EnumHasFlagToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public Visibility TrueResult { get; set; }
        /// <summary>
        /// Set this to Hidden to keep the element's layout space when the test fails.
        /// </summary>
        public Visibility FalseResult { get; set; }

        public EnumHasFlagToVisibilityConverter()
        {
            TrueResult = System.Windows.Visibility.Visible;
            FalseResult = System.Windows.Visibility.Collapsed;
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
                // Example: a value of A|B with parameter B gives TrueResult; parameter C gives
                // FalseResult. A zero parameter always gives TrueResult.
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


    [ValueConversion(typeof(Enum), typeof(Visibility))]
    public class EnumIsValueToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public Visibility TrueResult { get; set; }
        public Visibility FalseResult { get; set; }

        public EnumIsValueToVisibilityConverter()
        {
            TrueResult = System.Windows.Visibility.Visible;
            FalseResult = System.Windows.Visibility.Collapsed;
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
                // For a boxed enum, Equals needs the same type and value, so a string
                // ConverterParameter never matches. A null value throws, is caught, and gives
                // FalseResult.
                result = value.Equals(parameter);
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
