using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// Title bar for a window without system chrome: the window's icon and title, and the
    /// close button that HasClose shows. Dragging it moves the window.
    /// The look comes from the Torritix_WindowHeader style in ResourceLibrary.xaml.
    /// </summary>
    [TemplatePart(Name = "PART_Close", Type = typeof(ButtonBase))]
    public class Torritix_WindowHeader : Control
    {
        #region "DependencyProperties"

            public bool HasClose
            {
                get { return (bool)GetValue(HasCloseProperty); }
                set { SetValue(HasCloseProperty, value); }
            }

            public static readonly DependencyProperty HasCloseProperty = DependencyProperty.Register(
                "HasClose", typeof(bool), typeof(Torritix_WindowHeader), new FrameworkPropertyMetadata(false));

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ButtonBase button = Template.FindName("PART_Close", this) as ButtonBase;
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

            window.DragMove();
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
