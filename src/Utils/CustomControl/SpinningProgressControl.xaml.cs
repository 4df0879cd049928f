/*
 * Draws a ring of fading dots on a canvas and keeps a percentage text in step with a nullable
 * progress value. Setting Progress updates the read-only ProgressString through its change
 * callback. The dots are rebuilt when the control loads and again whenever Color changes. Changes
 * to Diameter, CircleCount or CircleRadius show up only at the next rebuild.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SetupRST.Utils.CustomControl
{
    public partial class SpinningProgressControl : UserControl
    {
        public static readonly DependencyProperty DiameterProperty =
            DependencyProperty.Register(nameof(Diameter), typeof(int), typeof(SpinningProgressControl), new PropertyMetadata(100));
        public static readonly DependencyProperty CircleCountProperty =
            DependencyProperty.Register(nameof(CircleCount), typeof(int), typeof(SpinningProgressControl), new PropertyMetadata(10));
        public static readonly DependencyProperty CircleRadiusProperty =
            DependencyProperty.Register(nameof(CircleRadius), typeof(int), typeof(SpinningProgressControl), new PropertyMetadata(5));
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(nameof(Color), typeof(Brush), typeof(SpinningProgressControl), new PropertyMetadata(Brushes.Black, OnColorChanged));

        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register(nameof(Progress), typeof(uint?), typeof(SpinningProgressControl),
                                        new PropertyMetadata(null, ProgressChanged));

        /// <summary>
        /// Registered read-only so only this control can write it, through the private setter that
        /// uses this key.
        /// </summary>
        private static readonly DependencyPropertyKey _progressStringPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ProgressString), typeof(string), typeof(SpinningProgressControl) , new FrameworkPropertyMetadata());
        public static readonly DependencyProperty ProgressStringProperty = _progressStringPropertyKey.DependencyProperty;

        /// <summary>
        /// Turns the percent into a fraction and formats it with P0, so Progress 42 becomes 0.42
        /// and reads "42%" under en-US. A null progress clears the text to null.
        /// </summary>
        private static void ProgressChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (!(dependencyObject is SpinningProgressControl spinningProgressControl)) return;
            spinningProgressControl.ProgressString = spinningProgressControl.Progress == null
                    ? null
                    : (spinningProgressControl.Progress.Value / 100d).ToString("P0");
        }
        public string ProgressString
        {
            get { return (string)GetValue(ProgressStringProperty); }
            private set { SetValue(_progressStringPropertyKey, value); }
        }

        public uint? Progress
        {
            get { return (uint?)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public int Diameter
        {
            get { return (int)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }
        public int CircleCount
        {
            get { return (int)GetValue(CircleCountProperty); }
            set { SetValue(CircleCountProperty, value); }
        }
        public int CircleRadius
        {
            get { return (int)GetValue(CircleRadiusProperty); }
            set { SetValue(CircleRadiusProperty, value); }
        }
        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public SpinningProgressControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing first keeps the dot count equal to CircleCount on each rebuild. A zero or
        /// negative CircleCount draws nothing.
        /// </summary>
        private void SpinningWheel_Loaded(object sender, RoutedEventArgs e)
        {
            SpinningWheelCanvas.Children.Clear();

            // Integer division, so an odd Diameter loses half a unit: 101 gives 50.
            int radius = Diameter / 2;

            for (int i = 0; i < CircleCount; i++)
            {
                // Opacity climbs from 0 for the first dot to (n-1)/n for the last, which is 0 to
                // 0.9 with the default 10 dots.
                Ellipse ellipse = new Ellipse
                {
                    Width = 2 * CircleRadius,
                    Height = 2 * CircleRadius,
                    Fill = this.Color,
                    Opacity = (double)i / this.CircleCount
                };

                double angle = i * (2.0 * Math.PI / this.CircleCount);
                // Dots are spaced evenly around a circle centred at (radius, radius). Subtracting
                // CircleRadius moves each dot's top-left corner so that its centre sits on that
                // circle. With the defaults, dot 0 lands at (95, 45).
                double x = radius * Math.Cos(angle) + radius - CircleRadius;
                double y = radius * Math.Sin(angle) + radius - CircleRadius;

                Canvas.SetLeft(ellipse, x);
                Canvas.SetTop(ellipse, y);

                SpinningWheelCanvas.Children.Add(ellipse);
            }

        }

        private static void OnColorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is SpinningProgressControl spinningWheelControl)
            {
                // Reuses the Loaded handler, which ignores its arguments, to repaint with the new
                // brush.
                spinningWheelControl.SpinningWheel_Loaded(null, null);
            }
        }
    }
}
