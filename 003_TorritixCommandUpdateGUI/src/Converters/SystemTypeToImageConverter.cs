/*
 * Chooses a system picture from application resources for a SystemType. App.IsOEM decides between
 * the OEM set and the Torritix set of image keys. Desktop, Tablet, Tower and AllInOne have their
 * own keys. Every other type falls to the laptop image of the chosen set. If the cast or the
 * lookup throws, the Torritix laptop image is used, even in OEM mode.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;
using Torritix.CommandUpdate.Core;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(SystemType), typeof(BitmapImage))]
    public class SystemTypeToImageConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage result = null;
            try
            {
                SystemType systemType = (SystemType)value;
                string resourceId = string.Empty;

                if (App.IsOEM)
                {
                    switch (systemType)
                    {
                        case SystemType.Desktop: { resourceId = "ImageOemDesktop"; break; }
                        case SystemType.Tablet: { resourceId = "ImageOemTablet"; break; }
                        case SystemType.Tower: { resourceId = "ImageOemTower"; break; }
                        case SystemType.AllInOne: { resourceId = "ImageOemAllInOne"; break; }
                        // Covers laptops and any SystemType value not listed above.
                        default: { resourceId = "ImageOemLaptop"; break; }
                    }
                }
                else
                {
                    switch (systemType)
                    {
                        case SystemType.Desktop: { resourceId = "ImageTorritixDesktop"; break; }
                        case SystemType.Tablet: { resourceId = "ImageTorritixTablet"; break; }
                        case SystemType.Tower: { resourceId = "ImageTorritixTower"; break; }
                        case SystemType.AllInOne: { resourceId = "ImageTorritixAllInOne"; break; }
                        default: { resourceId = "ImageTorritixLaptop"; break; }
                    }
                }

                // A resource that exists but is not a BitmapImage gives null here without reaching
                // the catch.
                result = Application.Current.FindResource(resourceId) as BitmapImage;
            }
            catch(Exception)
            {
                // TryFindResource gives null instead of throwing if this fallback image is missing
                // too.
                result = Application.Current.TryFindResource("ImageTorritixLaptop") as BitmapImage;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
