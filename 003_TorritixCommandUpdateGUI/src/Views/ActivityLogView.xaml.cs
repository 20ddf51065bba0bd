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
        }
    }
}
