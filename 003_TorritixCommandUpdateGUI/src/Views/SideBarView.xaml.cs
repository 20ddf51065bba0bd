/*
 * Sidebar control bound to the view model from MainViewModel.SideBar.
 */
using System.Windows.Controls;
using Torritix.CommandUpdate.GUI.ViewModels;
namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class SideBarView : UserControl
    {
        /// <summary>
        /// Read once, when the control is constructed.
        /// </summary>
        SideBarViewModel _vm = MainViewModel.SideBar;
        public SideBarView()
        {
            InitializeComponent();
            DataContext = _vm;
        }
    }
}
