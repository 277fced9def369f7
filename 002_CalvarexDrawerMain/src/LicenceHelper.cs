/*
 * Holds two unrelated helpers. PasswordBoxAssistant keeps a PasswordBox's Password and an attached
 * BoundPassword string in sync both ways once BindPassword is set true, and uses a private
 * UpdatingPassword flag so a change never bounces back to where it came from. LicenceHelper builds
 * a hardware fingerprint from WMI disk, processor and baseboard data, and checks a licence
 * version's major number against the model's. It also joins a message and its signature into one
 * byte array and splits them back apart, and keeps a numeric seed under a current-user registry
 * key.
 */
using System;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Globalization;
using CalvaRex.Drawer.Model;

namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// Attached properties that make the password of a PasswordBox bindable.
    /// Its use is controversial, as it exposes the password to the attached property.
    /// </summary>
    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// Two-way source for the password; the default is an empty string, and a new value reaches
        /// the box only while BindPassword is true on it.
        /// </summary>
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached(
            "BindPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// True only while HandlePasswordChanged runs, so OnBoundPasswordChanged can tell a change
        /// raised by the box itself and not write it back.
        /// </summary>
        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false));

        /// <summary>
        /// Assigning box.Password raises PasswordChanged, so the handler is detached first to keep
        /// that assignment from re-entering HandlePasswordChanged. Re-adding it afterwards leaves
        /// exactly one subscription whether or not one existed before.
        /// </summary>
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = d as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            // and when the BindPassword attached property has been set to true
            if (box == null || !GetBindPassword(d))
            {
                return;
            }

            // avoid recursive updating by ignoring the box's changed event
            box.PasswordChanged -= HandlePasswordChanged;

            string newPassword = (string)e.NewValue;

            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            // update the handler to handle future changes to the password
            box.PasswordChanged += HandlePasswordChanged;
        }

        /// <summary>
        /// Removing before adding keeps one handler per box, and setting the property false only
        /// removes it. The property system calls this only when the value really changes, so
        /// OldValue and NewValue differ.
        /// </summary>
        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // when the BindPassword attached property is set on a PasswordBox,
            // start listening to its PasswordChanged event
            PasswordBox box = dp as PasswordBox;

            if (box == null)
            {
                return;
            }

            bool wasBound = (bool)(e.OldValue);
            bool needToBind = (bool)(e.NewValue);

            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        /// <summary>
        /// The flag must be set before SetBoundPassword, because OnBoundPasswordChanged runs
        /// synchronously inside that call. It is cleared right after so later changes from the
        /// bound source do reach the box.
        /// </summary>
        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(box, true);

            // push the new password into the BoundPassword property
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }

    public static class LicenceHelper
    {
        /// <summary>
        /// Marker written between message and signature by JoinMessageAndSignature and searched for
        /// by SplitMessageAndSignature; both depend on this one sequence.
        /// </summary>
        private static readonly byte[] ByteSeparator = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 40 };

        public static string User { get; set; }
        public static string Password { get; set; }

        /// <summary>
        /// Gets the machine ID.
        /// </summary>
        public static string GetMachineId()
        {
            // The result has the form "#*", disk serial, "#", all processor IDs, "#", all
            // baseboard serials; for example disk "ABC", one CPU "XYZ" and board "B1" give
            // "#*ABC#XYZ#B1".
            StringBuilder machineId = new StringBuilder();
            ManagementObjectSearcher mos = new ManagementObjectSearcher(@"SELECT * FROM Win32_DiskDrive WHERE DeviceID=""\\\\.\\PHYSICALDRIVE0""");
            foreach (ManagementObject mo in mos.Get())
            {
                machineId.Append("#*");
                // A null serial becomes "None". The loop stops after the first match, and if
                // PHYSICALDRIVE0 is not found the "#*" part is left out, so the string starts with
                // "#".
                machineId.Append((((string)mo["SerialNumber"]) ?? "None").Trim());
                break;
            }
            ManagementObjectSearcher mos1 = new ManagementObjectSearcher("Select * From Win32_processor");
            ManagementObjectCollection queyCol = mos1.Get();
            machineId.Append("#");
            foreach (ManagementObject moc in queyCol)
            {
                // Several processors are concatenated with no separator, and StringBuilder appends
                // nothing for a null property value.
                machineId.Append(moc["ProcessorID"]);
            }
            ManagementObjectSearcher mos2 = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection queryCollection1 = mos2.Get();
            machineId.Append("#");
            foreach (ManagementObject mo in queryCollection1)
            {
                machineId.Append(mo["SerialNumber"]);
            }
            return machineId.ToString();
        }

        /// <summary>
        /// Only the text before the first dot counts. With Model.Version.Major at 3, "3.0" and
        /// "4.2" pass and "2.9" fails; a non-numeric part gives false, and a null argument throws
        /// inside the try and also gives false.
        /// </summary>
        public static bool IsVersionValid(string licenceVersion)
        {
            try
            {
                var firstNumber = licenceVersion.Split('.')[0];
                int i;
                
                if (int.TryParse(firstNumber, out i))
                {
                    return i >= CalvaRex.Drawer.Model.Version.Major;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        public static string GetVersion()
        {
            return CalvaRex.Drawer.Model.Version.GetVersion();
        }

        /// <summary>
        /// Output is the message bytes, then ByteSeparator, then the signature bytes; for example
        /// 100 + 10 + 128 bytes give a 238-byte array.
        /// </summary>
        public static byte[] JoinMessageAndSignature(byte[] message, byte[] signature)
        {
            return message.Concat(ByteSeparator).Concat(signature).ToArray();
        }

        /// <summary>
        /// Splits around the first complete ByteSeparator run, so the message part must not itself
        /// contain that sequence. Returns false, with both outputs null, when no full run exists.
        /// </summary>
        public static bool SplitMessageAndSignature(byte[] joined, out byte[] message, out byte[] signature)
        {
            int si = 0;
            for (int i = 0; i < joined.Length; i++)
            {
                if (joined[i] == ByteSeparator[si])
                {
                    si++;
                    if (si == ByteSeparator.Length)
                    {
                        // i is the index of the separator's last byte, so the message is the first
                        // i - Length + 1 bytes. For a 238-byte input whose run ends at index 109,
                        // that gives 100 message bytes and 238 - 109 - 1 = 128 signature bytes.
                        message = new byte[i - ByteSeparator.Length + 1];
                        signature = new byte[joined.Length - i - 1];
                        Buffer.BlockCopy(joined, 0, message, 0, message.Length);
                        Buffer.BlockCopy(joined, i + 1, signature, 0, signature.Length);
                        return true;
                    }
                }
                else
                {
                    si = 0;
                }
            }
            message = null;
            signature = null;
            return false;
        }

        /// <summary>
        /// Reads the seed from the registry.
        /// </summary>
        /// <returns>
        /// the seed. 0 if the seed is not found.
        /// </returns>
        public static double ReadSeedFromRegistry()
        {
            // Every failure yields 0, the same value as "not found": a missing key, a missing Ls
            // value, or text that does not parse.
            try
            {
                var softwareKey = Registry.CurrentUser.OpenSubKey(@"Software\TorreVex");
                if (softwareKey == null)
                {
                    return 0;
                }
                string culture = (string)softwareKey.GetValue("Culture");
                object lsObj = softwareKey.GetValue("Ls");
                if (lsObj != null)
                {
                    // Ls is parsed as text in the culture named by the Culture value. If Culture
                    // is absent, the CultureInfo constructor throws and the catch returns 0.
                    return double.Parse((string) lsObj, new CultureInfo(culture));
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Writes the seed to registry.
        /// </summary>
        /// <param name="seed">The seed.</param>
        public static void WriteSeedToRegistry(double seed)
        {
            // Opens the key writable if it exists, otherwise creates it. SetValue with a double
            // stores it as a string value, which ReadSeedFromRegistry parses back using the
            // Culture value.
            var softwareKey = Registry.CurrentUser.OpenSubKey(@"Software\TorreVex", true) ??
                              Registry.CurrentUser.CreateSubKey(@"Software\TorreVex");
            softwareKey.SetValue("Ls", seed);
        }
    }
}
