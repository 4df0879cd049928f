/*
 * Shows a borderless splash image, kept off the taskbar, taken from an embedded resource of the
 * entry assembly, sized for the screen DPI and centred on the primary screen. Show measures the
 * system DPI, builds the form and queues its own Close on the current WPF dispatcher at Loaded
 * priority. It then places the form with SetWindowPos and shows it. Close must come after Show,
 * since the form only exists from then on.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SetupRST
{
    public class SplashScreen
    {
        private System.Windows.Forms.Form _form;
        private string _resourceName;

        enum DeviceCaps
        {
            /// <summary>
            /// Logical pixels inch in X
            /// </summary>
            LOGPIXELSX = 88,
            HORZRES = 8,
            DESKTOPHORZRES = 118
        }

        /// <summary>
        /// The native RECT: four integer edges, passed by pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, DeviceCaps nIndex);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        static extern bool AdjustWindowRectExForDpi(ref RECT lpRect, int dwStyle, bool bMenu, int dwExStyle, UInt32 dpi);

        /// <summary>
        /// Derives DPI from the ratio of physical to logical desktop width. For example, 2880
        /// physical over 1920 logical gives 96 × 1.5 = 144, and at 100% scaling both widths match
        /// and the result is 96.
        /// </summary>
        static uint GetSystemDpi()
        {
            using (var g = Graphics.FromHwnd(IntPtr.Zero))
            {
                IntPtr desktop = g.GetHdc();
                int logicalScreenWidth = GetDeviceCaps(desktop, DeviceCaps.HORZRES);
                int physicalScreenWidth = GetDeviceCaps(desktop, DeviceCaps.DESKTOPHORZRES);
                g.ReleaseHdc(desktop);

                return (uint)(96f * physicalScreenWidth / logicalScreenWidth);
            }
        }

        uint SWP_NOZORDER = 0x0004;
        uint SWP_NOACTIVATE = 0x0010;

        public SplashScreen(string resourceName)
        {
            _resourceName = resourceName;
        }

        public void Show()
        {
            UInt32 dpi = GetSystemDpi();
            System.Drawing.Image image = System.Drawing.Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream(_resourceName));
            int width = image.Width;
            int height = image.Height;
            // 144 dpi gives 1.5.
            float scale = dpi / 96f;
            // Client rectangle at the scaled image size, so a 400×300 image at 144 DPI gives
            // 600×450. It is only used when the size is adjusted below.
            RECT windowRect = new RECT { Right = (int)(width * scale), Bottom = (int)(height * scale) };
            _form = new System.Windows.Forms.Form();
            _form.MinimizeBox = false;
            _form.MaximizeBox = false;
            _form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            _form.ShowIcon = false;
            _form.ShowInTaskbar = false;
            _form.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            _form.AutoScaleDimensions = new SizeF(6.0F, 13.0F);
            _form.Size = new System.Drawing.Size(width, height);
            _form.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            _form.BackgroundImage = image;

            // The splash closes itself once the dispatcher reaches work queued at Loaded priority,
            // so no caller has to close it.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded,
            new DispatcherOperationCallback(splashObj => { ((SplashScreen)splashObj).Close(); return null; }),
            this);

            var screen = Screen.PrimaryScreen.Bounds;
            var formBounds = _form.Bounds;
            // Centres the form using the primary screen's full bounds and the form's current
            // bounds, lifted 10 pixels above centre.
            System.Drawing.Point newLocation = new System.Drawing.Point((screen.Width / 2) - (formBounds.Width / 2), (screen.Height / 2) - (formBounds.Height / 2) - 10);

            // Width and height become the DPI-adjusted window size only at 96 DPI or more on a
            // supported OS. Otherwise the window keeps the unscaled image size.
            if (dpi >= 96)
            {
                if (Program.IsOsSupported())
                {
                    AdjustWindowRectExForDpi(ref windowRect, 0, false, 0, dpi);
                    width = windowRect.Right - windowRect.Left;
                    height = windowRect.Bottom - windowRect.Top;
                }
            }

            if (dpi > Int32.MaxValue)
            {
                System.Windows.MessageBox.Show("");
            }

            SetWindowPos(_form.Handle, IntPtr.Zero, newLocation.X, newLocation.Y, width, height,
                         SWP_NOZORDER | SWP_NOACTIVATE);
            _form.Show();
        }

        public void Close()
        {
            _form.Close();
        }
    }
}
