/*
 * A Binding whose source is always the GUISettings.Default object, in two-way mode. Settings
 * changed in the UI are written back to that object without naming the source in each binding.
 */
using System.Windows;
using System.Windows.Data;

namespace Torritix.CommandUpdate.GUI
{
    public class GUISettingsBindingExtension : Binding
    {
        public GUISettingsBindingExtension()
        {
            Initialize();
        }

        /// <summary>
        /// Sets the path through the base Binding constructor; Initialize then supplies the source
        /// and mode.
        /// </summary>
        public GUISettingsBindingExtension(string path)
            : base(path)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.Source = GUISettings.Default;
            this.Mode = BindingMode.TwoWay;
        }
    }
}
