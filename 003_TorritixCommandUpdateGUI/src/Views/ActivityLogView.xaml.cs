using System.Windows;
using Torritix.Clarity.Controls;
using Torritix.CommandUpdate.GUI.ViewModels;
namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class ActivityLogView : Torritix_Window
    {
        ActivityLogViewModel _vm = MainViewModel.ActivityLog;
        public ActivityLogView()
        {
            InitializeComponent();
            // Set after InitializeComponent, so XAML bindings resolve against the activity log
            // view model.
            DataContext = _vm;
            // The view model is kept for the whole run; each opening reads its data again.
            _vm.Load();
        }
    }
}
