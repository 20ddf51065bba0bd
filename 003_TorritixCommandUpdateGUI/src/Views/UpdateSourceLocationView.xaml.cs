/*
 * Code-behind for a user control that only loads its XAML-defined content and adds no logic.
 */
using System.Windows.Controls;

namespace Torritix.CommandUpdate.GUI.Views
{
    /// <summary>
    /// Interaction logic for UpdateSourceLocationView.xaml
    /// </summary>
    public partial class UpdateSourceLocationView : UserControl
    {
        public UpdateSourceLocationView()
        {
            InitializeComponent();
        }
    }
}
