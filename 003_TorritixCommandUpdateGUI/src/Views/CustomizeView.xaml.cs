/*
 * Window bound to MainViewModel.Update; it never calls Load, so it shows that view model's current
 * state.
 */
using System.Windows;
using Torritix.Clarity.Controls;
using Torritix.CommandUpdate.GUI.ViewModels;
namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class CustomizeView : Torritix_Window
    {
        UpdateViewModel _vm = MainViewModel.Update;
        public CustomizeView()
        {
            InitializeComponent();
            DataContext = _vm;

        }
    }
}
