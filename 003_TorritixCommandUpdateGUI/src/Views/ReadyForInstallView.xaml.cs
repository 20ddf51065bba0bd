/*
 * Window that only builds the components declared in its XAML.
 */
using System.Windows;
using Torritix.Clarity.Controls;

namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class ReadyForInstallView : Torritix_Window
    {
        public ReadyForInstallView()
        {
            InitializeComponent();
        }
    }
}
