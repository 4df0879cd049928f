/*
 * Main window that exposes dependency properties for a close-confirmation dialog, the close
 * button's enabled state and a loading panel. It lays itself out right-to-left when the current UI
 * culture reads that way. The properties have no change callbacks, so they only store values for
 * bindings and callers to read and set.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SetupRST.Main
{
    public partial class MainView : Window
    {
        public static readonly DependencyProperty IsCloseDialogOpenProperty =
            DependencyProperty.Register(nameof(IsCloseDialogOpen), typeof(bool), typeof(MainView), new PropertyMetadata(false));
        /// <summary>
        /// Holds whatever the close dialog shows, and is null until something sets it.
        /// </summary>
        public static readonly DependencyProperty CloseDialogContentProperty =
            DependencyProperty.Register(nameof(CloseDialogContent), typeof(object), typeof(MainView),
                                        new PropertyMetadata(null));
        /// <summary>
        /// Defaults to true, so the close button starts enabled.
        /// </summary>
        public static readonly DependencyProperty IsCloseButtonEnabledProperty =
                                                                            DependencyProperty.Register(nameof(IsCloseButtonEnabled),
                                                                            typeof(object),
                                                                            typeof(MainView),
                                                                            new PropertyMetadata(true));
        /// <summary>
        /// Starts as true, so the loading panel counts as open from construction until something
        /// sets it to false.
        /// </summary>
        public static readonly DependencyProperty IsLoadingPanelOpenedProperty =
                                                                             DependencyProperty.Register(nameof(IsLoadingPanelOpened),
                                                                             typeof(bool),
                                                                             typeof(MainView),
                                                                             new PropertyMetadata(true));


        public MainView()
        {
            InitializeComponent();
            // The culture is read once, at construction, so changing CurrentUICulture afterwards
            // does not flip the layout. For example, an Arabic or Hebrew UI culture gives
            // RightToLeft and English gives LeftToRight.
            this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
        }

        public bool IsCloseDialogOpen
        {
            get { return (bool)GetValue(IsCloseDialogOpenProperty); }
            set { SetValue(IsCloseDialogOpenProperty, value); }
        }

        public object CloseDialogContent
        {
            get { return GetValue(CloseDialogContentProperty); }
            set { SetValue(CloseDialogContentProperty, value); }
        }

        public bool IsCloseButtonEnabled
        {
            get { return (bool)GetValue(IsCloseButtonEnabledProperty); }
            set { SetValue(IsCloseButtonEnabledProperty, value); }
        }

        public bool IsLoadingPanelOpened
        {
            get { return (bool)GetValue(IsLoadingPanelOpenedProperty); }
            set { SetValue(IsLoadingPanelOpenedProperty, value); }
        }
    }
} 
