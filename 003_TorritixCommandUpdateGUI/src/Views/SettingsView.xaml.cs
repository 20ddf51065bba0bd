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
            // A window that opens again shows the saved settings, not the edits of the last one.
            _vm.Load();
            // Set after InitializeComponent, so XAML bindings resolve against the settings view
            // model.
            DataContext = _vm;
        }
    }
}
