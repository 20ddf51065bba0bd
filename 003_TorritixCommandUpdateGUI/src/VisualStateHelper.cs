using System.Windows;

namespace Torritix.CommandUpdate.GUI
{
    /// <summary>
    /// Lets a view model choose a visual state by binding: set on the element that holds the
    /// VisualStateGroups (UpdateView's root grid), each new value goes to that state.
    /// </summary>
    public static class VisualStateHelper
    {
        public static readonly DependencyProperty StateProperty = DependencyProperty.RegisterAttached(
            "State", typeof(string), typeof(VisualStateHelper), new PropertyMetadata(null, OnStateChanged));

        public static string GetState(DependencyObject element)
        {
            return (string)element.GetValue(StateProperty);
        }

        public static void SetState(DependencyObject element, string value)
        {
            element.SetValue(StateProperty, value);
        }

        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            string state = e.NewValue as string;
            if (element != null && !string.IsNullOrEmpty(state))
            {
                if (element.IsLoaded)
                {
                    VisualStateManager.GoToElementState(element, state, true);
                }
                else
                {
                    // The first value arrives before the view is shown: applied once it is.
                    element.Loaded -= Element_Loaded;
                    element.Loaded += Element_Loaded;
                }
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            element.Loaded -= Element_Loaded;
            string state = GetState(element);
            if (!string.IsNullOrEmpty(state))
            {
                VisualStateManager.GoToElementState(element, state, false);
            }
        }
    }
}
