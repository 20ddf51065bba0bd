/*
 * Hosts the update screen: binds to the view model from MainViewModel.Update and calls its
 * Initialize once, on the first Loaded event.
 */
using Torritix.CommandUpdate.GUI.ViewModels;
using System.Windows.Controls;
using System.Windows;

namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class UpdateView : UserControl
    {
        private bool _isLoaded;
        private UpdateViewModel _vm = MainViewModel.Update;

        public UpdateView()
        {
            InitializeComponent();

            DataContext = _vm;
            Loaded += UpdateView_Loaded;
        }

        private void UpdateView_Loaded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // WPF can raise Loaded again when the control re-enters the visual tree, so this flag
            // limits Initialize to one call per instance.
            if (_isLoaded)
            {
                return;
            }

            _isLoaded = true;
            _vm.Initialize();
        }
    }
}
