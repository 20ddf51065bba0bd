/*
 * User control with no logic beyond building its XAML; any data it shows comes through the
 * DataContext inherited from its parent.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.Clarity.Controls;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.GUI.ViewModels;
namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class ScheduleTabView : UserControl
    {
        public ScheduleTabView()
        {
            InitializeComponent();
        }
    }
}
