using System;
using System.Globalization;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;

namespace CalvaRex.Common.Gui
{
    /// <summary>
    /// A window whose bindings format numbers and dates in the program's current culture.
    /// </summary>
    public class LocalizedWindow : Window
    {
        private const int WM_MOUSEHWHEEL = 0x020E;

        public LocalizedWindow()
        {
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            FixLogitechCrash(this);
        }

        /// <summary>
        /// Some mouse drivers send horizontal wheel messages whose parameter overflows a 32-bit
        /// number, and WPF throws while reading it: such messages are marked handled before WPF sees
        /// them. Call it once the window's handle exists.
        /// </summary>
        public static void FixLogitechCrash(Window window)
        {
            var source = PresentationSource.FromVisual(window) as HwndSource;
            source?.AddHook((IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
            {
                long value = wParam.ToInt64();
                if (msg == WM_MOUSEHWHEEL && (value > int.MaxValue || value < int.MinValue))
                {
                    handled = true;
                }
                return IntPtr.Zero;
            });
        }
    }
}
