/*
 * Validates the program's licence against a signed licence file in the user's application-data
 * folder and, when that fails or needs renewing, against a licence server. Check is the entry
 * point: it passes the local licence to CheckInternal, which calls itself through server requests,
 * the credentials dialog and error boxes until a licence passes or the attempts run out. A
 * background task then revalidates online or checks update expiry. Every server reply is written
 * to the licence file and read back through ReadLocalLicence, so signature checking with the
 * shared static RSA key happens in one place. A random seed, also stored in the registry, ties
 * each reply to the request that produced it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Calvarex.Drawer.Main;
using CalvaRex.Common;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using Formatting = Newtonsoft.Json.Formatting;

namespace Calvarex.Drawer.Main
{
    public class CheckLicence
    {
        /// <summary>
        /// RSA public key shared by all instances. The static constructor loads it once, and it is
        /// used both to encrypt requests and to verify licence signatures.
        /// </summary>
        public static RSACryptoServiceProvider publicKey;

        /// <summary>
        /// Sentinel compared with the error text. When it matches, CheckInternal asks the server
        /// again without showing an error or the credentials dialog.
        /// </summary>
        private const string RefreshLicence = "UPDATE";
        private const int PORT_NUMBER = 15000;

        public string Password { get; set; }
        /// <summary>
        /// Seed of the latest request, or the value read back from the registry. A portable licence
        /// is accepted only when its seed matches this.
        /// </summary>
        private double seed;

        /// <summary>
        /// Set once CheckInternal has gone past the local licence to a new request or reread. Check
        /// uses it to decide whether a background revalidation is still needed.
        /// </summary>
        private bool serverValidation;

        public static bool IsUpToDate { get; private set; }
        public static bool IsUpdateAvailable { get; private set; }
        public static bool IsDownloadingUpdate { get; private set; }
        public static bool IsCheckingUpdate { get; private set; }

        public static bool IsPortableLicence { get; private set; }
        public static LicenceOptions Options { get; private set; }

        /// <summary>
        /// BulkLicence must be set before ReadPublicRsa runs, because the key resource is chosen by
        /// it. The flag is true when a file named bulklicence sits next to the entry executable.
        /// </summary>
        static CheckLicence()
        {
            BulkLicence = File.Exists(
                Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "bulklicence"));
            ReadPublicRsa();
        }

        public CheckLicence()
        {
        }

        private static double NextSeed()
        {
            byte[] bytes = new byte[8];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            // Keeps the top 53 of 64 random bits and divides by 2^53, giving a double in [0, 1)
            // that fits the mantissa exactly. With all bits set, for example, the result is (2^53
            // - 1) / 2^53, just below 1.
            return (BitConverter.ToUInt64(bytes, 0) >> 11) / (double)(1UL << 53);
        }

        /// <summary>
        /// Returns true as soon as a licence passes. Otherwise it deletes the local file, gets a
        /// fresh reply (from the server, or from the local file when the dialog is cancelled) and
        /// calls itself with attempt lowered by one. Check starts at 5, so at most five requests
        /// are made before attempt reaches 0 and the too-many-attempts box appears. A negative
        /// start, as CheckLicenceAsync passes, fails silently after one check.
        /// </summary>
        private bool CheckInternal(Message message, bool firstAttempt, int attempt)
        {
            // UpdateTime 1 asks for a key refresh and 2 marks a portable licence. Options is
            // recomputed on every call, and a null message gives None.
            bool updateKey = message != null && message.UpdateTime == 1;
            IsPortableLicence = message != null && message.UpdateTime == 2;
            Options = LicenceOptionsConverter.GetOptionMask(message?.Version);
            bool verified = false;
            string error = string.Empty;
            if (message != null)
            {
                if (!string.IsNullOrEmpty(message.User))
                {
                    LicenceHelper.User = message.User;
                    LicenceHelper.Password = message.Password;
                }
                verified = VerifyLicence(message, out error);
                // A key flagged for refresh is accepted only on a later call, so the first pass
                // always requests a new licence.
                if (verified && !(updateKey && firstAttempt))
                {
                    // A portable licence must carry the seed of this machine's last request
                    // (within 1E-15); a non-portable one passes on verification alone.
                    if (!IsPortableLicence || Math.Abs(message.Seed - seed) < 1E-15)
                        return true;
                }
                // Errors are shown only from the second call on, so a failing local licence on the
                // first pass leads straight to a new request without a message.
                if (!firstAttempt && error != RefreshLicence)
                {
                    if (error == Strings.LicenceErrorPortableAlreadyAssigned)
                    {
                        // For a portable licence held elsewhere, the message names the machine
                        // holding it when the server returns a name.
                        string ownerName = GetLicenceOwnerName();
                        if (!string.IsNullOrWhiteSpace(ownerName))
                            error = string.Format(Strings.LicenceErrorPortableAlreadyAssignedTo, ownerName);
                    }
                    MessageBox.Show(error, Strings.ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            // A count of 0 means the attempts are used up and is reported; a negative count fails
            // without a message.
            if (attempt <= 0)
            {
                if (attempt == 0)
                    MessageBox.Show(Strings.LicenceToManyAttempt, Strings.ApplicationTitle,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // Check if licence need update
            File.Delete(GetLicenceFileUri());
            Message newMessage;
            // The credentials dialog is skipped when the licence verified or the server asked for
            // a refresh. Otherwise OpenDataUserWindow decides, and a cancelled dialog falls back
            // to reading the local file.
            if (verified || error == RefreshLicence || OpenDataUserWindow(firstAttempt))
            {
                BusyWindow.OpenBox(Strings.LicenceWaitForVerification);
                message = new Message
                {
                    MachineId = LicenceHelper.GetMachineId(),
                    Password = Password,
                    Seed = NextSeed(),
                    User = LicenceHelper.User,
                    Version = LicenceHelper.GetVersion(),
                };
                // The seed is kept both in memory and in the registry before sending, so a later
                // Check can match a portable licence against it.
                seed = message.Seed;
                LicenceHelper.WriteSeedToRegistry(seed);
                newMessage = SendRequestToServer(message, "Home/AuthenticateV4");
                BusyWindow.CloseBox();
            }
            else
            {
                newMessage = ReadLocalLicence();
                if (newMessage == null)
                    return false;
                message = newMessage;
            }
            serverValidation = true;
            if (newMessage == null)
                MessageBox.Show(Strings.LicenceCannotConnectToServer, Strings.ApplicationTitle,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            else if (newMessage.Seed != message.Seed)
                return false; // Invalid seed, probably session was stolen
            // A null reply still recurses, so the next call skips verification and goes back to
            // the dialog or the local file.
            return CheckInternal(newMessage, false, --attempt);
        }

        /// <summary>
        /// Returns true when there is nothing to release (no readable local licence or no machine
        /// id) or when the server confirms. Returns false on connection or server errors.
        /// </summary>
        public bool Release()
        {
            bool cancel = false;
            // Cancelling the busy box only stops further retries; a request already under way
            // still completes.
            BusyWindow.OpenBox(Strings.LicenceWaitForRelease, () => cancel = true);
            Message local = ReadLocalLicence();
            if (local == null || string.IsNullOrEmpty(local.MachineId))
            {
                BusyWindow.CloseBox();
                return true;
            }
            Message message;
            int attempts = 3;
            // Up to three requests are tried while the reply is missing or a communication error
            // and the user has not cancelled.
            do
            {
                message = SendRequestToServer(local, "Home/ReleaseLicenceV4");
                attempts--;
            } while (!cancel && attempts > 0 && (message == null || message.Error == MessageError.ComunicationError));
            BusyWindow.CloseBox();

            if (message == null || message.Error == MessageError.ComunicationError)
            {
                MessageBox.Show(Strings.LicenceCannotConnectToServer, Strings.ApplicationTitle,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (message.Error == MessageError.None)
            {
                MessageBox.Show(Strings.LicenceReleased, Strings.ApplicationTitle,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                LicenceHelper.WriteSeedToRegistry(0);
                return true;
            }
            MessageBox.Show(Strings.LicenceGenericServerError, Strings.ApplicationTitle,
                MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        /// <summary>
        /// Revalidates against the server on a thread-pool task without blocking startup. It does
        /// nothing when offline or when the request hits a communication error.
        /// </summary>
        public void CheckLicenceAsync()
        {
            Task task = new Task(() =>
            {
                if (!InternetHelper.IsOnline(ServerName.Url))
                    return;
                Message message = new Message
                {
                    MachineId = LicenceHelper.GetMachineId(),
                    Password = Password,
                    Seed = NextSeed(),
                    User = LicenceHelper.User,
                    Version = LicenceHelper.GetVersion(),
                };
                seed = message.Seed;
                LicenceHelper.WriteSeedToRegistry(seed);
                message = SendRequestToServer(message, "Home/AuthenticateV4");
                if (message.Error == MessageError.ComunicationError)
                    return;
                // firstAttempt with attempt -1 means a single silent check: no dialog, no retry
                // and no error box from CheckInternal.
                if (!CheckInternal(message, true, -1))
                {
                    // A 20-second DispatcherTimer whose tick kills the process is started before
                    // the blocking message box. The process is also killed once the box is closed.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Tick += (s, e) => System.Diagnostics.Process.GetCurrentProcess().Kill();
                    timer.Interval = new TimeSpan(0, 0, 20);
                    timer.Start();
                    MessageBox.Show(Strings.LicenceErrorNoLicence, Strings.ApplicationTitle,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                CheckUpdateExpired();
            });
            task.Start();
        }

        /// <summary>
        /// Called at startup. It shuts the application down with exit code 1 when no licence passes
        /// within five attempts.
        /// </summary>
        public bool Check()
        {
            seed = LicenceHelper.ReadSeedFromRegistry();
            Message licence = ReadLocalLicence();
            if (!CheckInternal(licence, true, 5))
            {
                Application.Current.Shutdown(1);
                return false;
            }
            // When the local licence passed without a server request, the server is consulted in
            // the background. Otherwise the reply already came from the server, and only update
            // expiry is checked.
            if (!serverValidation)
                CheckLicenceAsync();
            else CheckUpdateExpired();
            return true;
        }

        /// <summary>
        /// Asks the server in the background whether the licence's update period has expired and
        /// publishes the answer to UpdateExpired and the welcome page. When offline, both are left
        /// untouched.
        /// </summary>
        private void CheckUpdateExpired()
        {
            Task task = new Task(() =>
            {
                Message message = ReadLocalLicence();
                if (!InternetHelper.IsOnline(ServerName.Url))
                    return;
                UpdateExpired = IsLicenceExpired(message) == MessageError.Expired;
                WelcomePage.IsUpdateExpired = UpdateExpired;
            });
            task.Start();
        }

        /// <summary>
        /// Without a readable local licence, the application is shut down with exit code 0 and an
        /// empty string is returned; GetUserName follows the same rule.
        /// </summary>
        public string GetLicenceInfo()
        {
            Message licence = ReadLocalLicence();
            if (licence == null)
            {
                Application.Current.Shutdown(0);
                return string.Empty;
            }
            return string.Format(Strings.LicenceInfo, licence.LicenceName);
        }

        public string GetUserName()
        {
            Message licence = ReadLocalLicence();
            if (licence == null)
            {
                Application.Current.Shutdown(0);
                return string.Empty;
            }
            return licence.User;
        }

        /// <summary>
        /// On the first attempt, a stored user name and password are used without asking. Otherwise
        /// the dialog opens with the user name filled in and the password blank, and its entries
        /// replace the stored ones whether or not it was confirmed.
        /// </summary>
        private bool OpenDataUserWindow(bool firstAttempt)
        {
            if (firstAttempt && !string.IsNullOrEmpty(LicenceHelper.User) && !string.IsNullOrEmpty(Password))
                return true;
            LicenceDataUser window = new LicenceDataUser();
            window.Username.Value = LicenceHelper.User;
            window.Password.Value = "";
            window.Valid = false;
            window.ShowDialog();
            LicenceHelper.User = window.Username.Value;
            Password = window.Password.Value;
            return window.Valid;
        }

        /// <summary>
        /// Encrypts the message with the public key and posts it. A url starting with "http" is
        /// used as is; anything else is appended to the server base address. The reply, up to 4096
        /// bytes, overwrites the local licence file and is read back, so a reply that fails
        /// signature verification yields null. Any exception gives a message with ComunicationError
        /// instead.
        /// </summary>
        private Message SendRequestToServer(Message message, string url = "Home/AuthenticateV4")
        {
            try
            {
                byte[] licenceBytes;
                using (Stream result = Task.Run(() => InternetHelper.HttpUploadFile(message.Encript(publicKey), url.StartsWith("http") ? url : ServerName.Url + url)).Result)
                {
                    licenceBytes = new BinaryReader(result).ReadBytes(4096);
                }
                File.WriteAllBytes(GetLicenceFileUri(), licenceBytes);
                return ReadLocalLicence();
            }
            catch (Exception)
            {
                return new Message { Error = MessageError.ComunicationError };
            }
        }

        /// <summary>
        /// The server answers with the integer value of a MessageError. Any failure, including a
        /// reply that is not a number, gives InvalidRequest.
        /// </summary>
        private MessageError IsLicenceExpired(Message message)
        {
            try
            {
                const string url = "Home/IsLicenceExpiredV4";
                using (Stream result = Task.Run(() => InternetHelper.HttpUploadFile(message.Encript(publicKey), ServerName.Url + url)).Result)
                {
                    return (MessageError)int.Parse(new StreamReader(result).ReadToEnd());
                }
            }
            catch (Exception)
            {
                return MessageError.InvalidRequest;
            }
        }

        /// <summary>
        /// The public key is stored DES-encrypted as an embedded resource, decrypted with one value
        /// serving as both key and IV, and loaded from its XML form into a 1024-bit RSA provider.
        /// </summary>
        private static void ReadPublicRsa()
        {
            string sSecurityKey = "KEY_HERE";
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider { Key = Encoding.ASCII.GetBytes(sSecurityKey), IV = Encoding.ASCII.GetBytes(sSecurityKey) };
            var cryptoTransform = DES.CreateDecryptor();
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(BulkLicence ? "Calvarex.Drawer.Main.Licence.BulkPublicKey.txt" : "Calvarex.Drawer.Main.Licence.PublicKey.txt"))
            using (CryptoStream cs = new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Read))
            using (StreamReader streamReader = new StreamReader(cs))
            {
                string secret = streamReader.ReadToEnd();
                publicKey = new RSACryptoServiceProvider(1024);
                publicKey.FromXmlString(secret);
            }
        }

        /// <summary>
        /// Returns null when the file is missing, cannot be split or fails signature verification.
        /// The password from the licence fills Password only when none is set yet, so a password
        /// typed in the dialog is kept.
        /// </summary>
        private Message ReadLocalLicence()
        {
            try
            {
                byte[] messageBytes;
                byte[] signatureBytes;
                LicenceHelper.SplitMessageAndSignature(File.ReadAllBytes(GetLicenceFileUri()),
                    out messageBytes, out signatureBytes);
                Message message = Message.Verify(publicKey, messageBytes, signatureBytes);
                if (string.IsNullOrEmpty(Password))
                    Password = message.Password;
                return message;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the folder on first use, so callers can write to the returned path directly.
        /// </summary>
        public static string GetLicenceFileUri()
        {
            string appFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "TorreVexDemo");
            if (!Directory.Exists(appFolder))
                Directory.CreateDirectory(appFolder);
            return Path.Combine(appFolder, "licence");
        }

        /// <summary>
        /// A licence whose version does not begin with the program's major version number is marked
        /// InvalidUserOrPassword on the message itself, so later readers of the message see the
        /// same error. With major version 3, for example, a licence version "2.5" is rejected.
        /// </summary>
        private bool VerifyLicence(Message licence, out string error)
        {

            if (!licence.Version.StartsWith(CalvaRex.Drawer.Model.Version.Major.ToString() ?? ""))
            {
                licence.Error = MessageError.InvalidUserOrPassword;
            }
            error = GetErrorString(licence.Error);
            return licence.Error == MessageError.None;
        }

        /// <summary>
        /// Maps each user-facing error to its localized text and None to an empty string. Any value
        /// without a case, such as ComunicationError, throws.
        /// </summary>
        private string GetErrorString(MessageError error)
        {
            switch (error)
            {
                case MessageError.None:
                    return string.Empty;

                case MessageError.InvalidRequest:
                    return Strings.LicenceErrorInvalidRequest;

                case MessageError.InvalidUserOrPassword:
                    return Strings.LicenceInvalidUserOrPassword;

                case MessageError.NoLicence:
                    return Strings.LicenceErrorNoLicence;

                case MessageError.PortableAlreadyAssigned:
                    return Strings.LicenceErrorPortableAlreadyAssigned;

                case MessageError.Expired:
                    return Strings.LicenceErrorExpired;

                default:
                    throw new ArgumentOutOfRangeException("error");
            }
        }

        public static bool UpdateExpired { get; private set; }

        public static bool BulkLicence { get; private set; }

        #region Update Check

        /// <summary>
        /// Strips the base path and the separator after it: base C:\app and path C:\app\sub\f.dll
        /// give sub\f.dll. The path must lie inside basePath.
        /// </summary>
        private static string MakeRelativePath(string basePath, string path)
        {
            return Path.GetFullPath(path).Substring(Path.GetFullPath(basePath).Length + 1);
        }

        /// <summary>
        /// Hashes every file below path, one line per file in the form relative path, comma, then
        /// the MD5 as uppercase hex without dashes.
        /// </summary>
        private static string CreateMd5(string path)
        {
            StringBuilder sb = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                Directory.GetFiles(path, "*.*", SearchOption.AllDirectories)
                .ForEach(f =>
                {
                    using (FileStream fs = File.OpenRead(f))
                        sb.AppendLine($"{MakeRelativePath(path, f)},{BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "")}");
                });
                sb.ToString();
                return sb.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Registers this machine's own network name as its display name with the server, keyed by
        /// user and machine id.
        /// </summary>
        public static void SetPcName()
        {
            InternetHelper.SendData(ServerName.Url + "Licence/SetDefaultMachineName", new Dictionary<string, string>
            {
                { "userId", LicenceHelper.User },
                { "machineId", LicenceHelper.GetMachineId() },
                { "name", Environment.MachineName },
            });
        }

        /// <summary>
        /// A null name falls back to the machine's network name.
        /// </summary>
        public static void SetPcName(string name)
        {

            InternetHelper.SendData(ServerName.Url + "Licence/SetMachineName", new Dictionary<string, string>
            {
                { "userId", LicenceHelper.User },
                { "machineId", LicenceHelper.GetMachineId() },
                { "name", name ?? Environment.MachineName },
            });
        }

        /// <summary>
        /// Asks the server which machine holds the user's licence. Returns the name only when the
        /// JSON reply has success true; a false flag or any error gives null.
        /// </summary>
        public static string GetLicenceOwnerName()
        {
            try
            {
                JObject json = JObject.Parse(Task.Run(async () => await InternetHelper.SendData(ServerName.Url + "Licence/GetLicenceOwnerMachineName", new Dictionary<string, string>
                {
                    { "userId", LicenceHelper.User },
                })).Result);
                if ((bool)json.SelectToken("success"))
                    return (string)json.SelectToken("name");
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
