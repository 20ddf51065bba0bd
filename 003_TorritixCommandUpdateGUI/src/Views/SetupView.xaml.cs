/*
 * Setup window bound to MainViewModel.Setup, which is reloaded before binding.
 */
using System.Windows;
using Torritix.Clarity.Controls;
using Torritix.CommandUpdate.GUI.ViewModels;
namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class SetupView : Torritix_Window
    {
        SetupViewModel _vm = MainViewModel.Setup;
        public SetupView()
        {
            InitializeComponent();
            _vm.Load();
            DataContext = _vm;
            // Read after Load so it reflects the freshly loaded data; when set, the window title
            // is replaced.
            if (_vm.IsOutOfBoxExperience)
            {
                Title = App.LoadResource<string>("localSetupOobeTitle");
            }
        }
    }
}
