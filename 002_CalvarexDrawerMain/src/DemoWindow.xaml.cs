/*
 * Shows a modal demo dialog, at most one at a time through ShowInWindow. Clicking the info element
 * opens the localized demo link, and loading the window sets its icon on newer Windows versions.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CalvaRex.Drawer.Localization.Properties;

namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// Логика взаимодействия для DemoWindow.xaml
    /// </summary>
    public partial class DemoWindow
    {
        private static int instances;

        public DemoWindow()
        {
            InitializeComponent();
        }

        public static void ShowInWindow()
        {
            // ShowDialog blocks until the dialog closes, so the counter stays 1 meanwhile and any
            // repeated call returns without opening a second window.
            if (instances == 0)
            {
                instances++;
                new DemoWindow().ShowDialog();
                instances--;
            }
        }

        private void DemoInfoClick(object sender, MouseButtonEventArgs e)
        {
            Process.Start(Strings.DemoWndLink);
        }

        private void DemoWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Windows XP reports major version 5, so the icon is only assigned from major version
            // 6 onward.
            if (Environment.OSVersion.Version.Major > 5)
            {
                Uri iconUri = new Uri("pack://application:,,,/Icons/app.ico", UriKind.RelativeOrAbsolute);
                Icon = BitmapFrame.Create(iconUri);
            }
        }
    }
}
