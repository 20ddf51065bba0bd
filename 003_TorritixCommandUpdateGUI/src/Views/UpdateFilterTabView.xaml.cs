/*
 * When one of three expanders opens, checks whether the last child of its content panel reaches
 * past the bottom of scrollView and, if so, scrolls down just far enough to show it. The
 * constructor routes both Expanded and Collapsed to one handler, which does nothing unless the
 * expander is now open. Any exception is reported through MainViewModel.ApplicationError instead
 * of being rethrown, with the expander's name and state attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Torritix.CommandUpdate.GUI.ViewModels;
using Torritix.Clarity.Controls;

namespace Torritix.CommandUpdate.GUI.Views
{
    /// <summary>
    /// Interaction logic for UpdateFilterTabView.xaml
    /// </summary>
    public partial class UpdateFilterTabView : UserControl
    {
        public UpdateFilterTabView()
        {
            InitializeComponent();
            expandCriticality.Expanded += Expander_Changed;
            expandCriticality.Collapsed += Expander_Changed;
            expandDevice.Expanded += Expander_Changed;
            expandDevice.Collapsed += Expander_Changed;
            expandUpdateType.Expanded += Expander_Changed;
            expandUpdateType.Collapsed += Expander_Changed;
        }

        private void Expander_Changed(object sender, RoutedEventArgs e)
        {
            Expander expander = sender as Expander;
            try
            {
                // Collapsing also fires this handler, so the IsExpanded check keeps a collapse
                // from scrolling.
                if (expander is not null && expander.IsExpanded)
                {
                    if(expander.Content is Panel panel)
                    {
                        // Only the last child is tested: if its corner is visible, the panel is
                        // taken to be fully shown.
                        UIElement child = panel.Children[panel.Children.Count - 1];
                        if (IsOutsideViewport(child))
                        {
                            ScrollToElement(child);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The expander name and state are attached to the exception so the error report
                // shows which section failed.
                if (expander is not null)
                {
                    if (!String.IsNullOrEmpty(expander.Name))
                    {
                        ex.Data.Add("Element", expander.Name);
                    }
                    ex.Data.Add(nameof(expander.IsExpanded), expander.IsExpanded.ToString());
                }
                MainViewModel.ApplicationError(ex, "GUI-UFTV1", ApplicationErrorType.Error, false);
            }
        }

        /// <summary>
        /// Checks if UI element is outside the Viewport, used in
        /// checking if the last child of a Panel is visible
        /// </summary>
        /// <param name="uiElement">Last Child of the Panel</param>
        /// <returns>Boolean Value</returns>
        private Boolean IsOutsideViewport(UIElement uiElement)
        {
            var frameworkElement = uiElement as FrameworkElement;
            
            if (frameworkElement is not null)
            {
                    GeneralTransform childTransform = frameworkElement.TransformToAncestor(scrollView);
                    Point bottomRightCorner = childTransform.Transform(new Point(frameworkElement.ActualWidth, frameworkElement.ActualHeight));
                    Rect viewportRect = new Rect(new Point(0, 0), scrollView.RenderSize);
                    // The union grows only when the point lies outside the viewport. For a 300x400
                    // viewport, a corner at (250, 450) gives a 300x450 union, so the element
                    // counts as outside.
                    if (Rect.Union(viewportRect, bottomRightCorner).Size == viewportRect.Size)
                    {
                        return false;
                    }
                    return true;
            }
            // Elements that are not FrameworkElements have no size to test and are treated as
            // visible.
            return false;
        }

        /// <summary>
        /// Set Scroll to a vertical position which
        /// ensures the uiElement is visible properly
        /// </summary>
        /// <param name="uiElement">Last Child of the Panel</param>
        private void ScrollToElement(UIElement uiElement)
        {
            var frameworkElement = uiElement as FrameworkElement;

            if (frameworkElement is not null)
            {
                GeneralTransform childTransform = frameworkElement.TransformToVisual(scrollView);
                Point topLeftFrameworkElement = childTransform.Transform(new Point(frameworkElement.Margin.Left, frameworkElement.Margin.Top));
                Rect elementRect = new Rect(topLeftFrameworkElement, frameworkElement.RenderSize);
                // Scrolls so the element's bottom meets the viewport's bottom: offset 100, bottom
                // 450 and height 400 give 150.
                Double pos = scrollView.VerticalOffset + (elementRect.Bottom - scrollView.ViewportHeight);
                // Clamped at 0 so an element already above the viewport bottom never produces a
                // negative offset.
                scrollView.ScrollToVerticalOffset(pos < 0 ? 0 : pos);
            }
        }
    }
}
