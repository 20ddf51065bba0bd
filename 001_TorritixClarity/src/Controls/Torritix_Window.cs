using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The control template should contain an element with this name; without it ShadeDown and
    /// ShadeUp do nothing.
    /// </summary>
    [TemplatePart(Name = "PART_ContentShade", Type = typeof(FrameworkElement))]
    public class Torritix_Window : Window
    {
        #region "Fields"

            private Thickness _noBorder = new Thickness(0);
            private Thickness _showBorder = new Thickness(1);
            /// <summary>
            /// Stacks are shared by every window of this type and keyed by WindowStackId. The top
            /// of each stack is the window that a new dialog on that id is owned by.
            /// </summary>
            private static Dictionary<string, Stack<Torritix_Window>> __windowStacks = new Dictionary<string, Stack<Torritix_Window>>();
            /// <summary>
            /// This is the first stack created while no default exists. ShowDialog with no id falls
            /// back to it, and it keeps that reference even after its key is removed from
            /// __windowStacks, until its last window leaves it.
            /// </summary>
            private static Stack<Torritix_Window> __defaultWindowStack = null;
            private Stack<Torritix_Window> _windowStack;

            private IntPtr _hwnd = IntPtr.Zero;
            private FrameworkElement _shade;
            private bool _isModal;

        #endregion

        #region "DependencyProperties"

            public Brush GripBrush
            {
                get { return (Brush)GetValue(GripBrushProperty); }
                set { SetValue(GripBrushProperty, value); }
            }

            public bool AutoShrinkToDisplaySize
            {
                get { return (bool)GetValue(AutoShrinkToDisplaySizeProperty); }
                set { SetValue(AutoShrinkToDisplaySizeProperty, value); }
            }

            public static readonly DependencyProperty GripBrushProperty = DependencyProperty.Register(
                "GripBrush", typeof(Brush), typeof(Torritix_Window), new FrameworkPropertyMetadata(null));

            public static readonly DependencyProperty AutoShrinkToDisplaySizeProperty = DependencyProperty.Register(
                "AutoShrinkToDisplaySize", typeof(bool), typeof(Torritix_Window), new FrameworkPropertyMetadata(true));

        #endregion

        #region "Constructors/Destructors"

            /// <summary>
            /// The ResizeMode metadata override lets the border be recomputed whenever ResizeMode
            /// changes on any instance.
            /// </summary>
            static Torritix_Window()
            {
                ResizeModeProperty.OverrideMetadata(typeof(Torritix_Window), new FrameworkPropertyMetadata(Torritix_Window_ResizeModeProperty_Changed));
            }

            public Torritix_Window() : base()
            {
                ShowInTaskbar = true;
                // With no system chrome, the template draws the frame, and
                // RefreshWindowBorderThickness decides whether a one pixel border is visible.
                WindowStyle = WindowStyle.None;
                // Every window starts on the same stack id, so all windows share one stack until a
                // subclass sets a different id.
                WindowStackId = Guid.Empty.ToString();
                SizeChanged += OnSizeChanged;
                // Subclasses are other types, so the Torritix_Window style of the application
                // resources (ResourceLibrary.xaml) is referenced here; a Style set in markup wins.
                SetResourceReference(StyleProperty, typeof(Torritix_Window));
            }

        #endregion

        public string WindowStackId { get; protected set; }

        /// <summary>
        /// This is idempotent per window, because a window pushes itself once only, the first time
        /// it needs a stack. A window whose id has no stack yet creates one. If no default exists,
        /// that stack also becomes the default.
        /// </summary>
        private void SetupWindowStack()
        {
            if(_windowStack == null)
            {
                if(__windowStacks.ContainsKey(WindowStackId))
                {
                    _windowStack = __windowStacks[WindowStackId];
                }
                else
                {
                    _windowStack = new Stack<Torritix_Window>();
                    __windowStacks.Add(WindowStackId, _windowStack);

                    if(__defaultWindowStack == null)
                    {
                        __defaultWindowStack = _windowStack;
                    }
                }

                _windowStack.Push(this);
            }
        }

        /// <summary>
        /// Takes this window off its stack, wherever it is on it, so that no later dialog is given
        /// a closed window as owner. A default stack left empty is no longer the default, so the
        /// next new stack becomes it.
        /// </summary>
        private void LeaveWindowStack()
        {
            if(_windowStack != null && _windowStack.Contains(this))
            {
                Torritix_Window[] others = _windowStack.Where(w => w != this).Reverse().ToArray();
                _windowStack.Clear();
                foreach(Torritix_Window window in others)
                {
                    _windowStack.Push(window);
                }

                if(_windowStack.Count == 0 && __defaultWindowStack == _windowStack)
                {
                    __defaultWindowStack = null;
                }
            }
        }

        /// <summary>
        /// This hides Window.Show, so it only runs when called through a Torritix_Window reference.
        /// A call through a base Window reference skips stack setup.
        /// </summary>
        public new void Show()
        {
            _isModal = false;
            SetupWindowStack();
            base.Show();
        }

        /// <summary>
        /// Closing a modeless window drops its whole keyed stack, including the entries of any
        /// other windows on that id. Modal windows leave the stack alone here. Every window, however
        /// it is closed, leaves its stack in OnClosed.
        /// </summary>
        public new void Close()
        {
            if(!_isModal && _windowStack != null)
            {
                __windowStacks.Remove(WindowStackId);
            }
            base.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            LeaveWindowStack();
        }

        public new bool? ShowDialog()
        {
            return ShowDialog(string.Empty);
        }

        /// <summary>
        /// A null or empty id uses the default stack when one exists. An unknown id leaves owner
        /// null, so the dialog opens unowned with no shade.
        /// </summary>
        public bool? ShowDialog(string windowStackId)
        {
            Torritix_Window owner = null;

            if(string.IsNullOrEmpty(windowStackId) && __defaultWindowStack != null)
            {
                // The default stack is never empty: the window that empties it clears it.
                owner = __defaultWindowStack.Peek();
            }
            else if(windowStackId != null && __windowStacks.ContainsKey(windowStackId) && __windowStacks[windowStackId].Count > 0)
            {
                owner = __windowStacks[windowStackId].Peek();
            }

            return ShowDialog(owner);
        }

        /// <summary>
        /// The order matters. The owner must be on a stack before this dialog can share it. The
        /// owner is shaded and this dialog is pushed before the blocking call. Both are undone
        /// after it returns, so nested dialogs stack and unwind in LIFO order.
        /// </summary>
        public bool? ShowDialog(Torritix_Window owner)
        {
            _isModal = true;

            if(owner != null)
            {
                owner.SetupWindowStack();
                _windowStack = owner._windowStack;

                try
                {
                    WindowInteropHelper helper = new WindowInteropHelper(this);
                    // The owner handle is zero until the owner's source is initialised, and in
                    // that case no native owner is set.
                    IntPtr ownerHandle = new WindowInteropHelper(owner).Handle;
                    if(ownerHandle != IntPtr.Zero)
                    {
                        helper.Owner = ownerHandle;
                    }
                }
                catch(Exception){}

                owner.ShadeDown();
                _windowStack.Push(this);
            }            

            // This blocks until the dialog closes. If it throws, the shade is still lifted and the
            // dialog still leaves the stack (a closed dialog has left it in OnClosed already).
            try
            {
                return base.ShowDialog();
            }
            finally
            {
                if(owner != null)
                {
                    owner.ShadeUp();
                    LeaveWindowStack();
                }
            }
        }

        ///<summary>
        /// This overrides to grab the PART_ContentShade control
        ///</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _shade = Template.FindName("PART_ContentShade", this) as FrameworkElement;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            _hwnd = new WindowInteropHelper(this).Handle;
            // The hook sees messages for this HWND before WPF processes them, so that
            // GETMINMAXINFO can be rewritten.
            HwndSource.FromHwnd(_hwnd).AddHook(new HwndSourceHook(WndProc));

            RefreshWindowBorderThickness();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(!AutoShrinkToDisplaySize)
            {
                return;
            }

            // Equal primary and virtual sizes mean one monitor, so the work area that excludes the
            // taskbar is the limit. With several monitors only the whole virtual desktop bounds
            // the window.
            if(SystemParameters.PrimaryScreenHeight == SystemParameters.VirtualScreenHeight &&
                SystemParameters.PrimaryScreenWidth == SystemParameters.VirtualScreenWidth)
            {
                //One monitor
                if(SystemParameters.WorkArea.Width < Width)
                {
                    Width = SystemParameters.WorkArea.Width;
                    Left = SystemParameters.WorkArea.Left;
                }

                if(SystemParameters.WorkArea.Height < Height)
                {
                    Height = SystemParameters.WorkArea.Height;
                    Top = SystemParameters.WorkArea.Top;
                }
            }
            else
            {
                //Dual monitor (or more)
                if(SystemParameters.VirtualScreenWidth < Width)
                {
                    Width = SystemParameters.VirtualScreenWidth;
                    Left = SystemParameters.VirtualScreenLeft;
                }

                if(SystemParameters.VirtualScreenHeight < Height)
                {
                    Height = SystemParameters.VirtualScreenHeight;
                    Top = SystemParameters.VirtualScreenTop;
                }
            }
        }

        ///<summary>
        /// Hook message processing to handle getminmaxinfo and themechanged and dwmcompositionchanged
        ///</summary>
        ///<param name="hwnd">Window handle</param>
        ///<param name="msg">windows message</param>
        ///<param name="wParam">wParam</param>
        ///<param name="lParam">lParam</param>
        ///<param name="handled">was the message handled</param>
        ///<returns>result from message handled</returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if(hwnd == _hwnd)
            {
                switch((Standard.WM)msg)
                {
                    case Standard.WM.GETMINMAXINFO:
                        HandleGetMinMaxInfo(wParam, lParam);
                        // The message is left unhandled so that default processing still runs on
                        // the structure that has just been rewritten.
                        handled = false;
                        break;
                    case Standard.WM.THEMECHANGED:                  //Fall-through
                    case Standard.WM.DWMCOMPOSITIONCHANGED:
                        RefreshWindowBorderThickness();
                        handled = true;
                        break;
                }
            }

            return IntPtr.Zero;
        }

        ///<summary>
        /// We listen to the property change so that we can determine the window border size
        ///</summary>
        private static void Torritix_Window_ResizeModeProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Torritix_Window window = d as Torritix_Window;
            if(window != null)
            {
                window.RefreshWindowBorderThickness();
            }
        }

        ///<summary>
        /// Set the window border thickness based on DWM state and resize mode
        ///</summary>
        private void RefreshWindowBorderThickness()
        {
            // A window with composition off, or with no resize edges, would otherwise have no
            // visible edge, so it gets a one pixel border.
            if(!Standard.NativeMethods.DwmIsCompositionEnabled() ||  //Windows classic mode                                 
                ResizeMode == ResizeMode.CanMinimize ||               //Window has no resize edges so it needs a visible border
                ResizeMode == ResizeMode.NoResize)
            {
                BorderThickness = _showBorder;
            }
            else
            {
                BorderThickness = _noBorder;
            }
        }

        ///<summary>
        /// This handles the WM_GETMINMAXINFO message to set the max size accodring to the MonitorFromWindow API function
        /// WPF doesn't automagically take into account whether or not you are currently on a dual monitor machine so we have
        /// to do it ourselves or maximising the window causes it to be half on one monitor half on the other
        ///</summary>
        ///<param name="wParam">message param</param>
        ///<param name="lParam">message param</param>
        ///<returns>0 - this doesn't process the message on</returns>
        private IntPtr HandleGetMinMaxInfo(IntPtr wParam, IntPtr lParam)
        {
            // The positions written here are relative to the monitor origin. For example, with a
            // monitor at Left 0 and its work area at Left 40 because of a left taskbar,
            // ptMaxPosition.x is 40 and ptMaxSize.x is the work area width.
            Standard.MINMAXINFO minMaxInfo = (Standard.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(Standard.MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            uint MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = Standard.NativeMethods.MonitorFromWindow(_hwnd, MONITOR_DEFAULTTONEAREST);

            // If no monitor is found, the structure is written back unchanged.
            if(monitor != IntPtr.Zero)
            {
                // Get monitor size
                Standard.MONITORINFO monitorInfo = Standard.NativeMethods.GetMonitorInfo(monitor);
                Standard.RECT rcWorkArea = monitorInfo.rcWork;
                Standard.RECT rcMonitorArea = monitorInfo.rcMonitor;

                //Only in CD the left and top codes are negative so we need to adjust for this in the maximised position
                minMaxInfo.ptMaxPosition.x = Math.Abs(rcWorkArea.Left - rcMonitorArea.Left);
                minMaxInfo.ptMaxPosition.y = Math.Abs(rcWorkArea.Top - rcMonitorArea.Top);
                minMaxInfo.ptMaxSize.x = Math.Abs(rcWorkArea.Right - rcWorkArea.Left);
                minMaxInfo.ptMaxSize.y = Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top);
            }

            Marshal.StructureToPtr(minMaxInfo, lParam, true);

            return IntPtr.Zero;
        }

        #region "ShadeMethods"

            public void ShadeDown()
            {
                if (_shade != null) 
                {
                    _shade.Visibility = Visibility.Visible;
                }
            }

            public void ShadeUp()
            {
                if (_shade != null) 
                {
                    _shade.Visibility = Visibility.Collapsed;
                }
            }
        #endregion
    }
}
