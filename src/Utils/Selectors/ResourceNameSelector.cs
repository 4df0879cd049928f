/*
 * Picks a DataTemplate by treating the bound item itself as a resource key in the application
 * resources. Non-string items, unknown keys and containers that are not a FrameworkElement fall
 * back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace SetupRST.Utils.Selectors
{
    class ResourceNameSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement)
            {
                if (item is string resourceName && Application.Current.Resources.Contains(resourceName))
                {
                    return Application.Current.Resources[resourceName] as DataTemplate;
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}
