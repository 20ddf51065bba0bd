/*
 * A small tray notification window. It places itself at the taskbar's corner, closes itself after
 * a timeout, and reports close or click back through a handler given to the constructor. Popup
 * shows the window, positions it by asking the shell where the taskbar sits, and starts a timer.
 * The timer, the CloseCommand and a mouse click all end by closing the window. Each of them first
 * queues the handler call at idle priority, so the caller hears about the action after the window
 * has closed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Torritix.CommandUpdate.GUI
{
    public partial class TrayAlert : Torritix_Window
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName,
                           string lpWindowName);

        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        private static extern uint SHAppBarMessage(uint dwMessage, ref TaskbarInfo data);

        /// <summary>
        /// Backing property for AlertText; the default is an empty string, and changes cause a
        /// re-render.
        /// </summary>
        public static readonly DependencyProperty AlertTextProperty =
            DependencyProperty.Register("AlertText",
              typeof(String), typeof(TrayAlert), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// A handler is required because every close or click path calls it without a null check.
        /// </summary>
        public TrayAlert(EventHandler<TaskTrayEventArgs> handler)
        {
            if (handler == null)
                throw new ArgumentNullException( "handler cannot be null" );

            InitializeComponent();
            this.WindowStackId = string.Empty;
            // Default lifetime of 25 seconds. Popup reads TimeoutMS when it creates the timer, so
            // changes must be made before calling Popup.
            this.TimeoutMS = 25000;
            this._handler = handler;
        }

        public int TimeoutMS
        {
            get;
            set;
        }

        public string AlertText
        {
            get { return (string)GetValue(AlertTextProperty); }
            set { SetValue(AlertTextProperty, value); }
        }
                     
        /// <summary>
        /// Call once per alert. Show comes before PositionWindow so that ActualWidth and
        /// ActualHeight have been measured by layout when the position is worked out.
        /// </summary>
        public void Popup()
        {
            this.Opacity = 0;
            this.Show();
            this.PositionWindow(true);

            System.Windows.Threading.DispatcherTimer autoCloseTimer = new System.Windows.Threading.DispatcherTimer();
            autoCloseTimer.Interval = TimeSpan.FromMilliseconds(this.TimeoutMS);

            autoCloseTimer.Tick += (sender, e) =>
            {
                // Stopping first makes Close run only once. The handler learns of the close as
                // when the user closes the alert.
                autoCloseTimer.Stop();
                DoClose();
            };
            // An alert the user closed first has told its handler already.
            this.Closed += (sender, e) => autoCloseTimer.Stop();

            autoCloseTimer.Start();

        }
             

        /// <summary>
        /// With useActual true, it uses the laid-out size; otherwise it uses the Width and Height
        /// properties. A taskbar on top puts the alert at top-right, and a taskbar on the left puts
        /// it at bottom-left. Every other edge, including right and bottom, puts it at
        /// bottom-right. Example: with a bottom taskbar, a work area of right 1920 and bottom 1040,
        /// and an alert 300 by 100, Left is 1615 and Top is 935. The call throws if the taskbar
        /// cannot be found.
        /// </summary>
        private void PositionWindow(bool useActual = true)
        {
            double width = (useActual) ? this.ActualWidth : this.Width;
            double height = (useActual) ? this.ActualHeight : this.Height;
            
            var taskbar = GetPositionInfo(_TASKBAR_CLASSNAME, null);            
            
            Edge edge = (Edge)taskbar.uEdge;
            switch (edge)
            {
                case Edge.Top:
                    // 5px offset between the alert and the bottom of the task area
                    this.Top = SystemParameters.WorkArea.Top + 5;
                    // 5px from the right border of the screen
                    this.Left = SystemParameters.WorkArea.Right - (width + 5);
                    break;
                case Edge.Left:
                    // 5px above the bottom of the work area
                    this.Top = SystemParameters.WorkArea.Bottom - (height + 5);

                    // 5px from the left border of the work area
                    this.Left = SystemParameters.WorkArea.Left + 5;
                    break;
                default:
                    // 5px offset between the alert and the top of the task area
                    this.Top = SystemParameters.WorkArea.Bottom - (height + 5);

                    // 5px from the right border of the screen
                    this.Left = SystemParameters.WorkArea.Right - (width + 5);
                    break;
            }
        }

        private const uint _ABM_GETTASKBARPOS = 0x05;
        private const string _TASKBAR_CLASSNAME = "Shell_TrayWnd";
        /// <summary>
        /// Laid out to match the shell's APPBARDATA structure that SHAppBarMessage fills in. Field
        /// order and types must stay as they are for the marshalled data to line up.
        /// </summary>
        private struct TaskbarInfo
        {
            public uint cbSize;
            public readonly IntPtr hWnd;
            public readonly uint uCallbackMessage;
            public readonly uint uEdge;
            public readonly RECT rc;
            public readonly int lParam;
        }

        /// <summary>
        /// Values match the shell's ABE_ edge codes returned in uEdge.
        /// </summary>
        private enum Edge: int
        {
            Undefined = -1,
            Left = 0,
            Top = 1,
            Right = 2,
            Bottom = 3
        }

        private struct RECT
        {
            public readonly int left;
            public readonly int top;
            public readonly int right;
            public readonly int bottom;
        }

        /// <summary>
        /// cbSize must hold the struct size before the call, or the shell does not fill the data.
        /// The call throws when no window of the given class exists, or when SHAppBarMessage
        /// returns anything other than 1.
        /// </summary>
        private static TaskbarInfo GetPositionInfo(string strClassName, string strWindowName)
        {
            TaskbarInfo info = new TaskbarInfo();
            info.cbSize = (uint)Marshal.SizeOf(info.GetType());

            IntPtr taskbarHandle = FindWindow(strClassName, strWindowName);
            if (taskbarHandle != IntPtr.Zero)
            {
                uint retVal = SHAppBarMessage(_ABM_GETTASKBARPOS, ref info);
                if (retVal != 1)
                    throw new Exception("Failed to communicate with the given Taskbar");
            }
            else
            {
                throw new Exception("Failed to find an Taskbar that matched the given criteria");
            }

            return info;
        }

        private EventHandler<TaskTrayEventArgs> _handler;

        private DelegateCommand _closeCmd = null;
        /// <summary>
        /// Created on first use, so every binding sees the same command instance.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCmd == null)
                {
                    _closeCmd = new DelegateCommand(DoClose);
                }
                return _closeCmd;
            }
        }

        /// <summary>
        /// The handler call is queued at ApplicationIdle on the current dispatcher. It therefore
        /// runs after Close returns and the Closed event has stopped the timer.
        /// </summary>
        private void DoClose()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                _handler(this, new TaskTrayEventArgs(TaskTrayEventType.AlertClose));
            }));      
            this.Close();
        }

        /// <summary>
        /// Mouse handler for a click on the alert. It reports AlertClicked rather than AlertClose,
        /// queued at idle priority, and then closes the window. The Closed event stops the timer,
        /// so no close report follows.
        /// </summary>
        private void AlertWindowClicked(Object sender, MouseButtonEventArgs e)
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                _handler(this, new TaskTrayEventArgs(TaskTrayEventType.AlertClicked));
            })); 
            this.Close();
        }

    }
}
