/*
 * Holds click and mouse handlers for a shared window template kept in a resource dictionary. Each
 * handler takes its target window from the DataContext of the element that raised the event, so
 * the template must bind that DataContext to the hosting Window. When it is not a Window, the
 * handler does nothing.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


namespace SetupRST.Main
{
    public partial class CustomWindow : ResourceDictionary
    {
        public CustomWindow()
        {
            InitializeComponent();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                Window windowObject = btn.DataContext as Window;
                if (windowObject != null)
                {
                    windowObject.WindowState = WindowState.Minimized;
                }
            }
        }

        /// <summary>
        /// Toggles between Normal and Maximized, then swaps the button's inner template so the icon
        /// shows what the next click will do. For example, a Normal window becomes Maximized and
        /// gets RestoreButtonContent. A Minimized window matches neither case and is left alone.
        /// </summary>
        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                Window windowObject = btn.DataContext as Window;
                if (windowObject != null)
                {
                    switch (windowObject.WindowState)
                    {
                        case WindowState.Normal:
                            windowObject.WindowState = WindowState.Maximized;
                            (btn.Content as ContentControl).Template = Application.Current.TryFindResource("RestoreButtonContent") as ControlTemplate;
                            break;
                        case WindowState.Maximized:
                            windowObject.WindowState = WindowState.Normal;
                            (btn.Content as ContentControl).Template = Application.Current.TryFindResource("MaximizeButtonContent") as ControlTemplate;
                            break;
                    }
                }
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement panel = sender as FrameworkElement;
            if (panel != null)
            {
                Window windowObject = panel.DataContext as Window;
                if (windowObject != null)
                {
                    windowObject.DragMove();
                }
            }
        }
    }

}
