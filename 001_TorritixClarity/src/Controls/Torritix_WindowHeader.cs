using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// Title bar for a window without system chrome: the window's icon and title, and the
    /// minimise, maximise and close buttons that HasMinimize, HasMaximize and HasClose show.
    /// Dragging it moves the window; a double click maximises or restores it when HasMaximize
    /// is set. The look comes from the Torritix_WindowHeader style in ResourceLibrary.xaml.
    /// </summary>
    [TemplatePart(Name = "PART_Minimize", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_Maximize", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_Close", Type = typeof(ButtonBase))]
    public class Torritix_WindowHeader : Control
    {
        #region "DependencyProperties"

            public bool HasClose
            {
                get { return (bool)GetValue(HasCloseProperty); }
                set { SetValue(HasCloseProperty, value); }
            }

            public bool HasMinimize
            {
                get { return (bool)GetValue(HasMinimizeProperty); }
                set { SetValue(HasMinimizeProperty, value); }
            }

            public bool HasMaximize
            {
                get { return (bool)GetValue(HasMaximizeProperty); }
                set { SetValue(HasMaximizeProperty, value); }
            }

            public static readonly DependencyProperty HasCloseProperty = DependencyProperty.Register(
                "HasClose", typeof(bool), typeof(Torritix_WindowHeader), new FrameworkPropertyMetadata(false));

            public static readonly DependencyProperty HasMinimizeProperty = DependencyProperty.Register(
                "HasMinimize", typeof(bool), typeof(Torritix_WindowHeader), new FrameworkPropertyMetadata(false));

            public static readonly DependencyProperty HasMaximizeProperty = DependencyProperty.Register(
                "HasMaximize", typeof(bool), typeof(Torritix_WindowHeader), new FrameworkPropertyMetadata(false));

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ButtonBase button = Template.FindName("PART_Minimize", this) as ButtonBase;
            if(button != null)
            {
                button.Click += Minimize_Click;
            }

            button = Template.FindName("PART_Maximize", this) as ButtonBase;
            if(button != null)
            {
                button.Click += Maximize_Click;
            }

            button = Template.FindName("PART_Close", this) as ButtonBase;
            if(button != null)
            {
                button.Click += Close_Click;
            }
        }

        /// <summary>
        /// The buttons handle their own mouse down, so this runs only for the bar itself.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            Window window = Window.GetWindow(this);
            if(window == null)
            {
                return;
            }

            if(e.ClickCount == 2)
            {
                if(HasMaximize)
                {
                    ToggleMaximize(window);
                }
            }
            else
            {
                window.DragMove();
            }
            e.Handled = true;
        }

        private void ToggleMaximize(Window window)
        {
            window.WindowState = (window.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if(window != null)
            {
                window.WindowState = WindowState.Minimized;
            }
            e.Handled = true;
        }

        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if(window != null)
            {
                ToggleMaximize(window);
            }
            e.Handled = true;
        }

        /// <summary>
        /// A Torritix_Window is closed through its own Close, so that its window stack is kept
        /// right.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            Torritix_Window clarityWindow = window as Torritix_Window;
            if(clarityWindow != null)
            {
                clarityWindow.Close();
            }
            else if(window != null)
            {
                window.Close();
            }
            e.Handled = true;
        }
    }
}
