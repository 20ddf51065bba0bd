/*
 * Proxy settings panel whose DataContext must be a SettingsViewModel. Each chunk of typed port
 * text must convert to an Int32. Pasted text that makes the port fail conversion is reset to the
 * saved port, with a warning. The password box is synced both ways with the view model's
 * ProxyPassword entry. It listens for view model changes only while loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.Clarity.Controls;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.GUI.ViewModels;
using MessageBox = Torritix.Clarity.Controls.Torritix_MessageBox;
namespace Torritix.CommandUpdate.GUI.Views
{
    public partial class ProxyView : UserControl
    {
        public ProxyView()
        {
            InitializeComponent();
           
            // handledEventsToo is true so this handler still runs after the TextBox has already
            // handled the paste command itself.
            port.AddHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(CommandExecuted), true);
            // Pasting does not raise text input, so CommandExecuted covers that path.
            port.PreviewTextInput += ProxyPort_PreviewTextInput;

            // A PasswordBox's text cannot be bound: it is copied to and from the settings view
            // model while the view is shown (Load, import and restore defaults change it too).
            password.PasswordChanged += (sender, e) => ViewModel["ProxyPassword"] = password.Password;
            // The immediate call fills the box with the current value, and the handler is removed
            // on Unloaded so a view that is not shown stops reacting.
            Loaded += (sender, e) => { ViewModel.PropertyChanged += ShowPassword; ShowPassword(this, null); };
            Unloaded += (sender, e) => ViewModel.PropertyChanged -= ShowPassword;
        }

        private SettingsViewModel ViewModel
        {
            get { return (SettingsViewModel)DataContext; }
        }

        /// <summary>
        /// Runs on any PropertyChanged. The comparison stops a loop: setting a different password
        /// raises PasswordChanged, which writes the same value back, and the next call finds them
        /// equal.
        /// </summary>
        private void ShowPassword(object sender, EventArgs e)
        {
            string saved = (string)ViewModel["ProxyPassword"];
            if (password.Password != saved)
            {
                password.Password = saved;
            }
        }

        private void ProxyPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // For example, "7" converts; "a" throws FormatException and the input is
                // swallowed.
                Convert.ToInt32(e.Text);
            }
            catch
            {
                e.Handled = true;
            }
        }

        private void CommandExecuted(object sender, RoutedEventArgs e)
        {
            var args = e as ExecutedRoutedEventArgs;
            if (args != null && args.Command == ApplicationCommands.Paste)
            {
                // Handled means the TextBox performed the paste, so port.Text now holds the full
                // result.
                if (e.Handled)
                {
                    try
                    {
                        // The whole text is checked; for example, pasting "8a" fails and triggers
                        // the reset.
                        Convert.ToInt32(port.Text);
                    }
                    catch
                    {
                        // Falls back to the saved UserSettings value, not the view model's unsaved
                        // one.
                        port.Text = UserSettings.Default.ProxyPort;
                        MessageBox.Show((Torritix_Window)Window.GetWindow(this), (string)FindResource("localProxyInvalidPortHeading"), (string)FindResource("localProxyInvalidPortMessage"), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, false);
                    }
                }
            }
        }
    }
}
