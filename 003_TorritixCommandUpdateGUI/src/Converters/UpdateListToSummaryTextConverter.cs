/*
 * Builds the summary line shown for a list of update components, such as how many are selected,
 * how many are visible and the download size of the selection. WPF calls Convert with the bound
 * list, and the converter parameter picks the wording. A ComponentUrgencyType parameter picks one
 * of three urgency-specific resource pairs, and any other parameter picks the generic "selected"
 * pair. In each pair, format 1 is used when something is selected and gets the formatted size as
 * its third argument. Format 2 is used when nothing is selected and gets only the two counts.
 */
using Torritix.CommandUpdate.GUI.ViewModels;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.GUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(List<UpdateComponent>), typeof(string))]
    public class UpdateListToSummaryTextConverter : IValueConverter
    {
        /// <summary>
        /// Reused for every conversion to turn the summed byte count into display text. It is
        /// passed the count as a string, not as a number.
        /// </summary>
        ByteSizeConverter _byteSizeConverter = new ByteSizeConverter();

        /// <summary>
        /// Adds up DownloadSize over the given list; an empty list gives 0. Convert only calls it
        /// with the selected items, and only when at least one is selected, so hidden items that
        /// are selected still add to the size.
        /// </summary>
        private long GetSize(List<UpdateComponent> updates)
        {
            long size = updates.Sum(update => { return update.Info.DownloadSize; });
            
            return size;
        }

        /// <summary>
        /// Returns the items with IsSelected set, whether or not they are hidden.
        /// </summary>
        private List<UpdateComponent> GetSelected(List<UpdateComponent> updates)
        {
            List<UpdateComponent> selectedUpdates = updates.FindAll(update => { return update.IsSelected; });

            return selectedUpdates;
        }

        /// <summary>
        /// Counts only items that are not hidden. This is the "total" in every summary, so it can
        /// be smaller than the selected count if hidden items are selected.
        /// </summary>
        private int GetTotal(List<UpdateComponent> updates)
        {
            int count = updates.Count(update => { return !update.IsHidden; });

            return count;
        }

        /// <summary>
        /// Returns an empty string when the value is not a List&lt;UpdateComponent&gt;, including
        /// null. It also returns an empty string when the urgency parameter is none of the three
        /// handled values. FindResource throws if a format key is missing from the application
        /// resources.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string txt = string.Empty;

            List<UpdateComponent> list = value as List<UpdateComponent>;

            if (list != null)
            {
                // The parameter is tested by type, so a string or missing parameter falls through
                // to the generic "selected" wording.
                if (parameter is ComponentUrgencyType)
                {
                    int totalUpdates = GetTotal(list);
                    List<UpdateComponent> selected = GetSelected(list);
                    int selectedCount = selected.Count;

                    switch((ComponentUrgencyType)parameter)
                    {
                        case ComponentUrgencyType.Urgent:
                            // Example: five updates with one hidden, and two selected with sizes
                            // 1000 and 500. This gives selectedCount 2, totalUpdates 4, and "1500"
                            // sent to the byte-size converter.
                            if (selectedCount > 0)
                            {
                                long size = GetSize(selected);
                                txt = string.Format((string)Application.Current.FindResource("localCriticalUpdatesFormat1"), selectedCount, totalUpdates, _byteSizeConverter.Convert(size.ToString(), typeof(string), null, culture));
                            }
                            else
                            {
                                txt = string.Format((string)Application.Current.FindResource("localCriticalUpdatesFormat2"), selectedCount, totalUpdates);
                            }
                            break;
                        case ComponentUrgencyType.Recommended:
                            if (selectedCount > 0)
                            {
                                long size = GetSize(selected);
                                txt = string.Format((string)Application.Current.FindResource("localRecommendedUpdatesFormat1"), selectedCount, totalUpdates, _byteSizeConverter.Convert(size.ToString(), typeof(string), null, culture));
                            }
                            else
                            {
                                txt = string.Format((string)Application.Current.FindResource("localRecommendedUpdatesFormat2"), selectedCount, totalUpdates);
                            }
                            break;
                        case ComponentUrgencyType.Optional:
                            if (selectedCount > 0)
                            {
                                long size = GetSize(selected);
                                txt = string.Format((string)Application.Current.FindResource("localOptionalUpdatesFormat1"), selectedCount, totalUpdates, _byteSizeConverter.Convert(size.ToString(), typeof(string), null, culture));
                            }
                            else
                            {
                                txt = string.Format((string)Application.Current.FindResource("localOptionalUpdatesFormat2"), selectedCount, totalUpdates);
                            }
                            break;
                    }
                }
                else
                {
                    int total = GetTotal(list);
                    List<UpdateComponent> selected = GetSelected(list);
                    int selectedCount = selected.Count;

                    // Same split as the urgency cases: the size argument {2} is only supplied when
                    // something is selected.
                    if(selectedCount > 0)
                    {
                        long size = GetSize(selected);
                        txt = string.Format((string)Application.Current.FindResource("localSelectedUpdatesFormat1"), selectedCount, total, _byteSizeConverter.Convert(size.ToString(), typeof(string), null, culture));
                    }
                    else
                    {
                        txt = string.Format((string)Application.Current.FindResource("localSelectedUpdatesFormat2"), selectedCount, total);
                    }
                }
            }

            return txt;
        }

        /// <summary>
        /// Summaries are display-only; a binding that writes back gets NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
