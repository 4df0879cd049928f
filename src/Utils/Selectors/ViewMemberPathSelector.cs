/*
 * Chooses a DataTemplate whose key is read from a string property of the bound item, named by
 * ViewMemeberPath. Lookup tries the selector's own Resources, then the container and its logical
 * ancestors, then the application resources. It falls back to the base selector when the item is
 * null, the key is empty or nothing matches.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SetupRST.Utils.Selectors
{
    public class ViewMemberPathSelector : DataTemplateSelector
    {
        public string ViewMemeberPath { get; set; }
        public ResourceDictionary Resources { get; set; } = null;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                var resourceName = GetResourceName(item);

                var element = container as FrameworkElement;

                if (!string.IsNullOrEmpty(resourceName))
                {
                    DataTemplate dataTemplate = null;

                    if (Resources != null && Resources.Contains(resourceName))
                    {
                        dataTemplate = Resources[resourceName] as DataTemplate;
                        // A key found here that holds something other than a DataTemplate does not
                        // stop the search.
                        if (dataTemplate != null) return dataTemplate;
                    }

                    if (element != null)
                    {
                        // every element redefinition will overwrite earlier one if it's there
                        dataTemplate = FindDataTemplate(resourceName, element);
                        if (dataTemplate != null)
                        {
                            return dataTemplate;
                        }
                    }

                    // An application resource with this key that is not a DataTemplate yields null
                    // rather than the base result.
                    if (Application.Current.Resources.Contains(resourceName))
                    {
                        return Application.Current.Resources[resourceName] as DataTemplate;
                    }
                }
            }


            return base.SelectTemplate(item, container);
        }

        private string GetResourceName(object item)
        {
            // Looks up a public instance property by the configured name. A missing property, or a
            // value that is not a string, gives null.
            PropertyInfo pi = item.GetType().GetProperty(ViewMemeberPath);
            if (pi != null)
            {
                return pi.GetValue(item) as string;
            }

            return null;

        }

        private DataTemplate FindDataTemplate(string name, FrameworkElement element)
        {
            if (element.Resources.Contains(name))
            {
                return element.Resources[name] as DataTemplate;
            }
            else if (element.Parent != null)
            {
                // The climb stops at the first parent that is not a FrameworkElement.
                if (element.Parent is FrameworkElement parent)
                {
                    return FindDataTemplate(name, parent);
                }
            }

            return null;
        }

    }
}
