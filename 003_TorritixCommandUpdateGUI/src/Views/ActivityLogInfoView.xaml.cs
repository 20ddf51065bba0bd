/*
 * Window that adds no behaviour to its XAML beyond building the components.
 */
using System.Windows;
using Torritix.Clarity.Controls;
namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class ActivityLogInfoView : Torritix_Window
    {
        public ActivityLogInfoView()
        {
            InitializeComponent();
        }
    }
}
