/*
 * Window with a Close button that closes it, whose logo is swapped for another geometry in OEM
 * mode.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Torritix.Clarity.Controls;
namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class InvalidSystemManufacturerView : Torritix_Window
    {
        public InvalidSystemManufacturerView()
        {
            InitializeComponent();

            // FindResource throws if no appIcon resource is in scope.
            if (App.IsOEM)
            {
                logo.Data = (Geometry)FindResource("appIcon");
            }
        }

        void Close_Click(Object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
