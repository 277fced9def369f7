/*
 * Saves the main window's position, size, state, two row heights, two column widths and help-popup
 * flags in the executable's appSettings, and restores them on the next start. The constructor
 * reads each value through ConfigurationManager.AppSettings and applies it. When a key is missing
 * or can't be parsed, it keeps the window's current value. It also subscribes to Closed, so that
 * WindowClosed writes the values back. Every write goes through SetValue, which loads the
 * configuration into the shared static fields and saves at once. SaveSettings then clears those
 * fields, so the next write loads the file again.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CalvaRex.Drawer.ViewModel;

namespace Calvarex.Drawer.Main
{
    public class UserWindowSettings
    {
        /// <summary>
        /// Shared by the instance and the static helpers; both are null between saves until
        /// OpenSettings fills them again.
        /// </summary>
        private static KeyValueConfigurationCollection settings;
        private static Configuration config;

        #region Keys

        private const string Top = "Top";
        private const string Left = "Left";
        private const string Width = "Width";
        private const string Height = "Height";
        private const string WindowState = "WindowState";

        private const string Col1 = "Col1";
        private const string Col2 = "Col2";
        private const string Row1 = "Row1";
        private const string Row2 = "Row2";

        private const string MousePopupHelpVisibility = "MousePopupHelpVisibility";
        private const string DynamicInputPopupHelpVisibility = "DynamicInputPopupHelpVisibility";
        private const string SnapPopupHelpVisibility = "SnapPopupHelpVisibility";

        #endregion 

        /// <summary>
        /// Returns null when the key is absent or its text is not a number, so callers can tell
        /// "not stored" from a stored zero. Invariant culture matches how SetValue writes, e.g.
        /// "300.5" reads back as 300.5 under any user locale.
        /// </summary>
        public static double? GetDoubleValue(string key)
        {
            if (double.TryParse(ConfigurationManager.AppSettings[key], NumberStyles.Any, CultureInfo.InvariantCulture, out double r))
            {
                return r;
            }

            return null;
        }

        private System.Windows.WindowState? GetWindowStateValue(string key)
        {
            if (Enum.TryParse(ConfigurationManager.AppSettings[key], true, out System.Windows.WindowState r))
            {
                return r;
            }

            return null;
        }

        /// <summary>
        /// Writes one value and saves the file at once; because SaveSettings nulls the fields, each
        /// call reopens the configuration.
        /// </summary>
        private static void SetValue(string key, double value)
        {
            if (settings == null)
            {
                OpenSettings();
            }

            // The collection's Add is used only for new keys, while existing entries are updated
            // in place.
            if (Array.IndexOf(settings.AllKeys, key) == -1)
            {
                settings.Add(key, value.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                settings[key].Value = value.ToString(CultureInfo.InvariantCulture);
            }

            SaveSettings();
        }

        private static void SetValue(string key, string value)
        {
            if (settings == null)
            {
                OpenSettings();
            }

            if (Array.IndexOf(settings.AllKeys, key) == -1)
            {
                settings.Add(key, value);
            }
            else
            {
                settings[key].Value = value;
            }

            SaveSettings();
        }

        public UserWindowSettings(MainWindow window)
        {
            window.Closed += WindowClosed;

            // Source for small window check
            //https://stackoverflow.com/questions/10866291/get-screen-size-on-wpf-app

            var showMouseHelp = GetDoubleValue(MousePopupHelpVisibility);
            // A missing value gives null, and null != 0 is true, so the popup is shown unless 0
            // was stored explicitly.
            window.MouseHelpPopup.Visibility = showMouseHelp != 0 ? Visibility.Visible : Visibility.Collapsed;

            var top = window.Top;
            var left = window.Left;
            var width = window.Width;
            var height = window.Height;

            var vtop = GetDoubleValue(Top);
            if (vtop != null)
            {
                top = vtop.Value;
            }

            var vleft = GetDoubleValue(Left);
            if (vleft != null)
            {
                left = vleft.Value;
            }

            var vwidth = GetDoubleValue(Width);
            if (vwidth != null)
            {
                width = vwidth.Value;
            }

            var vheight = GetDoubleValue(Height);
            if (vheight != null)
            {
                height = vheight.Value;
            }

            // If the restored rectangle leaves the virtual desktop, it first keeps the size and
            // moves the window to the origin.
            if (IsWindowValidLocation(left, top, width, height) == false)
            {
                // Check if opening at top left corner is valid
                left = 0;
                top = 0;

                // Top left corner is not valid either: shrink the window
                if (IsWindowValidLocation(left, top, width, height) == false)
                {
                    // The window is larger than the whole virtual desktop, so it gets half its
                    // size, e.g. a 3840-wide desktop gives a width of 1920.
                    width = SystemParameters.VirtualScreenWidth / 2;
                    height = SystemParameters.VirtualScreenHeight / 2;
                }
            }

            window.Top = top;
            window.Left = left;
            window.Width = width;
            window.Height = height;

            // A missing or unreadable state gives the enum default, Normal.
            window.WindowState = GetWindowStateValue(WindowState).GetValueOrDefault();
            if (window.WindowState == System.Windows.WindowState.Minimized)
            {
                window.WindowState = System.Windows.WindowState.Normal; // Can't start the app in minimized mode!
            }

            var row1 = GetDoubleValue(Row1);
            if (row1 != null)
            {
                var row = window.MainContent.RowDefinitions[1];
                // Only the number is restored and the row keeps its current unit type, so a star
                // row saved as 2 comes back as 2*.
                row.Height = new GridLength(row1.Value, row.Height.GridUnitType);
            }

            var row2 = GetDoubleValue(Row2);
            if (row2 != null)
            {
                var row = window.MainContent.RowDefinitions[3];
                row.Height = new GridLength(row2.Value, row.Height.GridUnitType);
            }

            var col1 = GetDoubleValue(Col1);
            if (col1 != null)
            {
                var column = window.MainContent.ColumnDefinitions[0];
                column.Width = new GridLength(col1.Value, column.Width.GridUnitType);
            }


            var col2 = GetDoubleValue(Col2);
            if (col2 != null)
            {
                var column = window.MainContent.ColumnDefinitions[2];
                column.Width = new GridLength(col2.Value, column.Width.GridUnitType);
            }
        }

        private static void OpenSettings()
        {
            // Opens the executable's own configuration file for writing. Reads elsewhere go
            // through the cached ConfigurationManager.AppSettings instead.
            config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            settings = config.AppSettings.Settings;
        }

        private static void SaveSettings()
        {
            if (config == null)
            {
                OpenSettings();
            }

            config.Save(ConfigurationSaveMode.Modified);

            // Drops the cached appSettings section, so later GetDoubleValue calls see what was
            // just saved.
            ConfigurationManager.RefreshSection("appSettings");
            Calvarex.Drawer.Main.Properties.Settings.Default.Reload();

            // Clearing both fields makes the next SetValue or SaveSettings load a fresh copy of
            // the file.
            config = null;
            settings = null;
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            // When this flag is set, nothing is written and the handler stays attached.
            if(CheckLicence.BulkLicence)
            {
                return;
            }

            var window = (MainWindow)sender;
            // Detaching first means a second Closed event can't save the layout twice.
            window.Closed -= WindowClosed;

            if (settings == null)
            {
                OpenSettings();
            }

            SetValue(Top, window.Top);
            SetValue(Left, window.Left);
            SetValue(Width, window.Width);
            SetValue(Height, window.Height);
            SetValue(WindowState, window.WindowState.ToString());

            SetValue(Row1, window.MainContent.RowDefinitions[1].Height.Value);
            SetValue(Row2, window.MainContent.RowDefinitions[3].Height.Value);
            SetValue(Col1, window.MainContent.ColumnDefinitions[0].Width.Value);
            SetValue(Col2, window.MainContent.ColumnDefinitions[2].Width.Value);

            // The checkbox value is stored inverted: checked stores 0, which the constructor reads
            // as Collapsed, and unchecked stores 1.
            SetValue(MousePopupHelpVisibility, !window.MouseHelpPopupCheckBox.IsChecked.Value ? 1 : 0);

            SaveSettings();
        }

        /// <summary>
        /// The whole rectangle must lie inside the virtual desktop. For example, with left 0 and
        /// width 1920, x = 1500 and width = 600 reach 2100, which is outside.
        /// </summary>
        private static bool IsWindowValidLocation(double x, double y, double width, double height) =>
            x >= SystemParameters.VirtualScreenLeft &&
            y >= SystemParameters.VirtualScreenTop &&
            x + width <= SystemParameters.VirtualScreenWidth + SystemParameters.VirtualScreenLeft &&
            y + height <= SystemParameters.VirtualScreenHeight + SystemParameters.VirtualScreenTop;

        private static string GetSettingName(HelpPopup popup)
        {
            switch (popup)
            {
                case HelpPopup.DynamicInputTooltip:
                    return DynamicInputPopupHelpVisibility;
                case HelpPopup.SnapTooltip:
                    return SnapPopupHelpVisibility;
                default:
                    return null;
            }
        }

        public static void DontShowHelpAgain(HelpPopup popup)
        {
            // Storing 1 is what makes ShowHelp return false for this popup from then on.
            SetValue(GetSettingName(popup), 1); // Hide help;
        }

        public static bool ShowHelp(HelpPopup popup)
        {
            var setting = GetDoubleValue(GetSettingName(popup));
            // Help stays visible unless exactly 1 is stored; a missing key or any other number
            // shows it.
            return setting == null || setting != 1;
        }
    }
}
