/*
 * A WPF ListView that sorts its items when a GridView column header is clicked and keeps dragged
 * columns from becoming narrower than a minimum width. A header click picks a direction by
 * comparing the clicked header with the stored last header and direction. It then takes the sort
 * key from the column's attached property or its string header, rewrites the default collection
 * view's sort and raises SortChanged. A drag handler on the header thumbs applies ColumnMinWidth
 * and the header's own MinWidth.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.ComponentModel;

namespace Torritix.Clarity.Controls
{
    public class Torritix_ListView : ListView
    {
        /// <summary>
        /// Raised after each sorting header click, once the new header and direction are stored, so
        /// SortColumn and SortDirection already show the new state.
        /// </summary>
        public event EventHandler SortChanged;

        public static readonly DependencyProperty ColumnMinWidthProperty =
            DependencyProperty.Register("ColumnMinWidth",
                                         typeof(double),
                                         typeof(Torritix_ListView),
                                         new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Set on a column; when it is null or empty, the column's Header string is used as the
        /// sort key.
        /// </summary>
        public static readonly DependencyProperty SortPropertyNameProperty =
            DependencyProperty.RegisterAttached("SortPropertyName", typeof(string), typeof(Torritix_ListView));

        /// <summary>
        /// Null until the first sort. A null value makes the next click on the current sort column
        /// sort ascending.
        /// </summary>
        private ListSortDirection? _lastDirection = null;
        private GridViewColumnHeader _lastHeaderClicked;

        public Torritix_ListView()
        {
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeaderClickedHandler));
            // Passing true runs the handler even when the drag event was already marked handled.
            AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(ThumbDragDelta), true);
        }

        public ListSortDirection? SortDirection
        {
            get { return _lastDirection; }
        }

        public GridViewColumn SortColumn
        {
            get
            {
                GridViewColumn sortColumn = null;

                // Reading this property can change state: with no click yet, it returns the first
                // column and stores that column's Header as the last clicked header. If the Header
                // is not a GridViewColumnHeader, the field stays null and this fallback repeats on
                // later reads.
                if (_lastHeaderClicked == null)
                {
                    GridView gridView = View as GridView;
                    if (gridView != null && gridView.Columns.Count > 0)
                    {
                        sortColumn = gridView.Columns[0];
                        _lastHeaderClicked = sortColumn.Header as GridViewColumnHeader;
                    }
                }
                else
                {
                    sortColumn = _lastHeaderClicked.Column;
                }
                
                return sortColumn;
            }
        }

        public double ColumnMinWidth
        {
            get
            {
                return (double)GetValue(ColumnMinWidthProperty);               
            }
            set
            {
                SetValue(ColumnMinWidthProperty, value);               
            }
        }

        public static string GetSortPropertyName(GridViewColumn column)
        {
            if (column == null)
            {
                return null;
            }

            return (string)(column.GetValue(SortPropertyNameProperty));
        }

        public static void SetSortPropertyName(GridViewColumn column, string value)
        {
            column.SetValue(SortPropertyNameProperty, value);
        }

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
                    
            if (headerClicked != null && headerClicked.Column != null)
            {                
                ListSortDirection direction;
                // The comparison uses SortColumn, so before any click the first column counts as
                // current. A first click on it takes the same-header branch and sorts ascending
                // because _lastDirection is null.
                if (headerClicked.Column != SortColumn)
                {
                    //Click a header first time, should ascending
                    if (_lastHeaderClicked != null)
                    {
                        // Clearing the old header's Tag leaves the direction string only on the
                        // header being sorted.
                        _lastHeaderClicked.Tag = null;
                    }
                    headerClicked.Tag = "Ascending";
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    //In the same header
                    if (_lastDirection == null || _lastDirection == ListSortDirection.Descending)
                    {
                        //The last sort direction is unknown or descending, should ascending
                        headerClicked.Tag = "Ascending";
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        //The last sort direction is ascending, should descending
                        headerClicked.Tag = "Descending";
                        direction = ListSortDirection.Descending;
                    }

                }


                string sortPropertyName = GetSortPropertyName(headerClicked.Column);
                if (string.IsNullOrEmpty(sortPropertyName))
                {
                    // For example, a column with no SortPropertyName and the header "Name" sorts
                    // by the path "Name". A non-string header gives a null key.
                    sortPropertyName = headerClicked.Column.Header as string;
                }
                
                Sort(sortPropertyName, direction);

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;

                if (SortChanged != null)
                {
                    SortChanged(this, new EventArgs());
                }
            }
        }

        private void ThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            Control senderControl = e.OriginalSource as Control;
            if (senderControl != null)
            {
                // Any exception raised while adjusting the width is swallowed, so the drag
                // continues without a change.
                try
                {
                    GridViewColumnHeader columnHeader = senderControl.TemplatedParent as GridViewColumnHeader;

                    if (columnHeader != null)
                    {
                        if (columnHeader.Column.ActualWidth < this.ColumnMinWidth)
                        {
                            columnHeader.Column.Width = this.ColumnMinWidth;
                        }

                        // Both checks read ActualWidth, which the first assignment does not change
                        // before layout, so the second sets the larger limit. For example, with
                        // width 30, ColumnMinWidth 40 and header MinWidth 60, the column ends at 60;
                        // with header MinWidth 20 it ends at 40.
                        if (columnHeader.Column.ActualWidth < columnHeader.MinWidth)
                        {
                            columnHeader.Column.Width = Math.Max(columnHeader.MinWidth, this.ColumnMinWidth);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void Sort(string sortBy, ListSortDirection direction)
        {
            // The default view is shared by every control bound to the same source, so they all
            // see this sort. Nothing happens when no view is returned.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(this.ItemsSource);

            if (dataView != null)
            {
                // Clearing first keeps exactly one sort key active, so repeated clicks replace the
                // sort instead of stacking keys.
                dataView.SortDescriptions.Clear();
                SortDescription sortDescription = new SortDescription(sortBy, direction);

                dataView.SortDescriptions.Add(sortDescription);

                dataView.Refresh();
            }
        }
    }
}
