using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;

namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// Keeps the sort of a list in GUISettings. Torritix_ListView sorts the default collection
    /// view of its ItemsSource (it clears the sort descriptions, then adds the new one), and the
    /// view model owns that source: so the view model puts the saved sort on the same view before
    /// the list shows it, and saves each sort the list makes. The column is the sort property name.
    /// </summary>
    internal static class ListSortState
    {
        public static void Keep(IEnumerable items, string savedColumn, ListSortDirection savedDirection, Action<SortDescription> save)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(items);

            // GUISettings starts with no column: the list keeps the order of the log or inventory.
            if (!string.IsNullOrEmpty(savedColumn))
            {
                view.SortDescriptions.Add(new SortDescription(savedColumn, savedDirection));
            }

            ((INotifyCollectionChanged)view.SortDescriptions).CollectionChanged += (sender, e) =>
            {
                if (view.SortDescriptions.Count > 0)
                {
                    save(view.SortDescriptions[0]);
                }
            };
        }
    }
}
