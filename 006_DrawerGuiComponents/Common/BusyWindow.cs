using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CalvaRex.Drawer.Localization.Properties;

namespace CalvaRex.Common.Gui
{
    /// <summary>
    /// A small modeless "please wait" box. It runs on a thread of its own, so it stays drawn and its
    /// Cancel button answers while the caller's thread is busy.
    /// </summary>
    public static class BusyWindow
    {
        private static Window box;

        public static void OpenBox(string message, Action cancel = null)
        {
            CloseBox();
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                var panel = new StackPanel { Margin = new Thickness(20) };
                panel.Children.Add(new TextBlock { Text = message, Margin = new Thickness(0, 0, 0, 10) });
                var window = new Window
                {
                    Title = Strings.WindowTitle,
                    Content = panel,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.ToolWindow,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    Topmost = true
                };
                if (cancel != null)
                {
                    var button = new Button { Content = Strings.Cancel, IsCancel = true, MinWidth = 80 };
                    button.Click += (s, e) =>
                    {
                        button.IsEnabled = false;
                        cancel();
                    };
                    panel.Children.Add(button);
                }
                window.Closed += (s, e) => window.Dispatcher.InvokeShutdown();
                box = window;
                window.Show();
                shown.Set();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            shown.Wait();
        }

        /// <summary>
        /// Closes the open box; a second call, or a call with no box open, does nothing.
        /// </summary>
        public static void CloseBox()
        {
            var window = Interlocked.Exchange(ref box, null);
            window?.Dispatcher.BeginInvoke(new Action(window.Close));
        }
    }
}
