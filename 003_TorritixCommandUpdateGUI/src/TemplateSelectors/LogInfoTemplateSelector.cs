/*
 * Picks the template used to show a log entry's data. Entries whose Data dictionary has a "Type"
 * of "Log" or "Error" get the log/error template. Every other entry, including one with no "Type"
 * key, gets the key/value template.
 */
using Torritix.CommandUpdate.Logging;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.CommandUpdate.GUI.TemplateSelectors
{
    public class LogInfoTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            LogEntry entry = item as LogEntry;

            // Both casts must succeed: a non-LogEntry item or a container that is not a
            // FrameworkElement falls back to the base selector.
            if(entry != null && element != null)
            {
                if(entry.Data.ContainsKey("Type"))
                {
                    string type = entry.Data["Type"];

                    if(type == "Log" || type == "Error")
                    {
                        // FindResource searches from the container up through its parents and the
                        // application resources, and throws if the key is not found.
                        return element.FindResource("TypeLogOrErrorTemplate") as DataTemplate;
                    }
                    else
                    {
                        return element.FindResource("TypeKeyValueTemplate") as DataTemplate;
                    }
                }
                else
                {
                    return element.FindResource("TypeKeyValueTemplate") as DataTemplate;
                }
            }

            return base.SelectTemplate(item, container);
        }            
    }
}
