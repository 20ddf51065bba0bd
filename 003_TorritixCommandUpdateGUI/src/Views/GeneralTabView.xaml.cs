/*
 * User control with no logic beyond building its XAML.
 */
using System.Windows.Controls;
namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class GeneralTabView : UserControl
    {
        public GeneralTabView()
        {
            InitializeComponent();
        }
    }
}
