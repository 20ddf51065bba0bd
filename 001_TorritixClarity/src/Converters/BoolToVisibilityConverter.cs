/*
 * Maps a boolean binding value to one of two settable Visibility values and back; deriving from
 * MarkupExtension lets XAML use it inline, with ProvideValue returning the instance itself.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Torritix.Clarity.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// By default, true shows the element and false collapses it so it takes no layout space.
        /// </summary>
        public BoolToVisibilityConverter()
        {
            this.ValueTrueResult = Visibility.Visible;
            this.ValueFalseResult = Visibility.Collapsed;
        }

        public Visibility ValueTrueResult { get; set; }
        public Visibility ValueFalseResult { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // System.Convert.ToBoolean treats null as false and nonzero numbers as true, so null
            // maps to ValueFalseResult.
            bool boolValue = System.Convert.ToBoolean(value);
            return boolValue ? ValueTrueResult : ValueFalseResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a value equal to ValueTrueResult gives true; anything else, including null,
            // gives false.
            return (ValueTrueResult.Equals(value) ? true : false);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
