using System.Windows;

using Torritix.Clarity.Controls;
using Torritix.CommandUpdate.GUI.ViewModels;
using Torritix.CommandUpdate.Universal.Extensions;

namespace Torritix.CommandUpdate.GUI.Views
{
    /// <summary>
    /// Interaction logic for UpdateHistoryView.xaml
    /// </summary>
    public partial class UpdateHistoryView
        : Torritix_Window
    {
        /// <summary>
        /// Taken from the shared MainViewModel when the window is created, so every window binds
        /// the same instance.
        /// </summary>
        UpdateHistoryViewModel _vm = MainViewModel.UpdateHistory;

        public UpdateHistoryView()
        {
            InitializeComponent();
            DataContext = _vm;
            // The view model is kept for the whole run; each opening reads its data again.
            _vm.Load();
        }
    }
}
