/*
 * Main window whose constructor registers it as the process-wide instance, gives it a new view
 * model as data context, and subscribes to the application's unhandled-exception event. That event
 * routes UI-thread exceptions to MainViewModel.ApplicationError as fatal, once per constructed
 * window.
 */
namespace Torritix.CommandUpdate.GUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    using Microsoft.Win32;

    using Torritix.Clarity.Controls;
    using Torritix.CommandUpdate.GUI.ViewModels;
    
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Torritix_Window
    {
        static MainWindow _instance;

        /// <summary>
        /// Constructs a window on first access and relies on the constructor to store itself; a
        /// window created this way is not shown.
        /// </summary>
        public static MainWindow Instance
        {
            get 
            {
                if (_instance == null)
                    new MainWindow();

                return _instance; 
            }
        }

        public MainWindow()
            : base()
        {
            InitializeComponent();

            this.WindowStackId = "MainWindow";
            this.DataContext = new MainViewModel();
            _instance = this;

            App.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);


        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MainViewModel.ApplicationError(e.Exception, "GUI-MW1", ApplicationErrorType.FatalError, true);
        }
    }
}
