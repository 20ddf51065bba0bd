using System.Windows;
using Torritix.Clarity.Controls;
using Torritix.CommandUpdate.GUI.ViewModels;
namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class SettingsView : Torritix_Window
    {
        SettingsViewModel _vm = MainViewModel.Settings;
        public SettingsView()
        {
            InitializeComponent();
            // Set after InitializeComponent, so XAML bindings resolve against the settings view
            // model.
            DataContext = _vm;
        }
    }
}
