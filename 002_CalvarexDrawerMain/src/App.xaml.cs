/*
 * Runs the application's startup and shutdown. A static constructor sets the UI culture and
 * creates a named mutex. Application_Startup applies config and registry settings, refuses a
 * second instance, and picks a document: first the crash recovery file, then the command-line or
 * activation argument. It queues windows in nextToOpen and shows them modally one after another,
 * and windows enqueued by OpenMainWindow, OpenWelcomeWindow or OpenNewWizard during a dialog are
 * shown next. Application_Exit saves settings, releases the mutex and launches a process, passing
 * -restart when Restart is set. Unhandled dispatcher exceptions are reported to a server or
 * written to log.txt, and TextBox class handlers change selection and numpad behaviour.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Configuration;
using System.Deployment.Application;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;
using CalvaRex.Common;
using CalvaRex.Drawer.GuiComponents;
using CalvaRex.Drawer.Localization;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;
using Localization = CalvaRex.Drawer.Localization;
using CalvaRex.Versioning;

namespace Calvarex.Drawer.Main
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App
  {
    static App()
    {
      // The mutex is only created here and not owned. Ownership is taken in Application_Startup
      // and given back in Application_Exit.
      singleInstanceMutex = new Mutex(false, "{C6EF8096-1AC6-4E30-A017-9E9A3C26F733}");

      // The UI culture follows the regional format culture. Overriding the default Language makes
      // WPF bindings format numbers and dates with that culture instead of WPF's en-US default.
      Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
      FrameworkElement.LanguageProperty.OverrideMetadata(
        typeof(FrameworkElement),
        new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
    }
    private static Mutex singleInstanceMutex;
    private Queue<Window> nextToOpen = new Queue<Window>();
    /// <summary>
    /// The recovery file sits beside the executing assembly. When it exists at startup, the user is
    /// offered to reopen it, and it is always deleted afterwards.
    /// </summary>
    private string recoveryFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "recovery.save");
    private MainWindow window;
    public bool autoReleaseLicence;
    /// <summary>
    /// Registry path under HKEY_CURRENT_USER holding the Culture and AutoReleaseLicence values that
    /// ReadSettingsFromRegistry and SaveSettingsToRegistry share.
    /// </summary>
    public const string RegystryFolder = @"Software\TorreVex";


    /// <summary>
    /// Leaves every setting untouched when the key is missing. Any failure, such as a value of the
    /// wrong type, resets the language to the default.
    /// </summary>
    public void ReadSettingsFromRegistry()
    {
      try
      {
        using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegystryFolder);
        if (key == null)
          return;
        var localizeLanguageName = (string)key.GetValue("Culture");
        if (localizeLanguageName != null)
          LanguageManager.SetNewCurrentLanguage(localizeLanguageName);
        else
          LanguageManager.SetNewCurrentLanguage(null);
        // A missing value reads as 1, so licence auto-release defaults to on. A stored 0 turns it
        // off, and any positive number turns it on.
        autoReleaseLicence = (int)key.GetValue("AutoReleaseLicence", 1) > 0;
      }
      catch
      {
          LanguageManager.SetNewCurrentLanguage(null);
      }
    }

    /// <summary>Sets the Internet Explorer emulation mode used by the embedded browser</summary>
    private void SetWebBrowserIeVersion()
    {
      const string browserEmulation = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
      const string applicationName = "TorreVex.exe";

      // Opens the emulation key for writing, creating it when absent. A value already present for
      // the executable is never overwritten.
      using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(browserEmulation,
                                                                Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree)
                ?? Microsoft.Win32.Registry.CurrentUser.CreateSubKey(browserEmulation,
                                                                     Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
      if (key == null)
        return;

      const int ie8rendering = 8000;
      if (key.GetValue(applicationName) == null)
        key.SetValue(applicationName, ie8rendering, Microsoft.Win32.RegistryValueKind.DWord);
    }

    public void SaveSettingsToRegistry()
    {
        // Writes the current UI culture name back, so ReadSettingsFromRegistry restores it on the
        // next start.
        using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegystryFolder, true)
              ?? Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegystryFolder);

        key.SetValue("Culture", Thread.CurrentThread.CurrentUICulture.Name);
        key.SetValue("AutoReleaseLicence", autoReleaseLicence ? 1 : 0);
    }

    private void Application_Startup(object sender, StartupEventArgs e)
    {
      ServicePointManager.DefaultConnectionLimit = 8;

      SetAssemblyBinding();
      SetWebBrowserIeVersion();
      ReadSettingsFromRegistry();

      // WaitOne with a zero timeout returns at once. False means another instance holds the mutex.
      if (!singleInstanceMutex.WaitOne(TimeSpan.Zero, true))
      {
        _ = MessageBox.Show(Localization.Properties.Strings.ErrorMoreThanOneInstance);
        // Nulling the mutex tells Application_Exit that this process never owned it, so saving
        // settings and releasing are skipped.
        singleInstanceMutex = null;
        Shutdown(1);
        return;
      }

      // Class handlers apply to every TextBox in the application, so no window needs its own focus
      // or key handling.
      EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotKeyboardFocusEvent,
        new RoutedEventHandler(TextBoxGotFocus));
      EventManager.RegisterClassHandler(typeof(TextBox), UIElement.PreviewMouseLeftButtonDownEvent,
        new RoutedEventHandler(TextBoxLeftButtonDown));
      EventManager.RegisterClassHandler(typeof(TextBox), UIElement.PreviewKeyDownEvent,
        new KeyEventHandler(TextBoxPreviewKeyDown));

      HelpHandler.Init();

      new CheckLicence().Check();
      Stats.Init();

      var viewModel = default(DrawerViewModel);
      if (File.Exists(recoveryFileName))
      {
        if (MessageBox.Show(
              Localization.Properties.Strings.FileRecoveryAfterCrash,
              Localization.Properties.Strings.WindowTitle,
              MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
          // The loaded document gets no file path, so a later save has to choose one instead of
          // targeting the recovery file deleted just below.
          viewModel = FileLoader.Open(recoveryFileName);
          if (viewModel != null)
            viewModel.FilePath.Value = null;
        }
        File.Delete(recoveryFileName);
      }

      if (viewModel == null)
      {
        var filePath = OpenedByDoubleClickedFile(e);
        // An argument starting with '-', such as "-restart", is a flag rather than a file path.
        viewModel
          = string.IsNullOrEmpty(filePath) || filePath[0] == '-'
              ? null
              : FileLoader.Open(filePath);
      }

      // Without a document the welcome page opens. It shows its about panel only when the sole
      // argument is "-restart".
      if (viewModel == null)
        OpenWelcomeWindow(e.Args.Length == 1 && e.Args[0] == "-restart");
      else
        OpenMainWindow(viewModel);

      // Each ShowDialog blocks until its window closes. Windows enqueued meanwhile, for example by
      // OpenNewWizard, are shown in turn until the queue is empty.
      while (nextToOpen.Count > 0)
      {
        var window = nextToOpen.Dequeue();
        Current.MainWindow = window;
        //диалоговое окно
        _ = window.ShowDialog();
        // Clearing DataContext detaches the closed window from its view model.
        window.DataContext = null;
      }

      Shutdown(0);
    }

    /// <summary>
    /// Runs its body once only, guarded by the SuppressVCRuntimeWarning app setting. It replaces
    /// the runtime section with the embedded binding XML, then sets Restart and requests shutdown,
    /// so Application_Exit relaunches with "-restart".
    /// </summary>
    private static void SetAssemblyBinding()
    {
      var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
      if (config.AppSettings.Settings["SuppressVCRuntimeWarning"] != null)
        return;
      config.AppSettings.Settings.Add("SuppressVCRuntimeWarning", "true");
      config.Save(ConfigurationSaveMode.Modified);
      var doc = new XmlDocument();
      doc.LoadXml(Calvarex.Drawer.Main.Properties.Resources.AssemblyBinding);
      config.Sections["runtime"].SectionInformation.SetRawXml(doc.InnerXml);
      config.Save(ConfigurationSaveMode.Modified);
      ConfigurationManager.RefreshSection("runtime");
      ConfigurationManager.RefreshSection("appSettings");

      Restart = true;
      Current.Shutdown(0);
    }

    /// <summary>
    /// Only queues the window. It appears when the startup loop reaches it.
    /// </summary>
    public void OpenMainWindow(DrawerViewModel viewModel = null)
    {
      window =
        new MainWindow
        {
          DataContext = viewModel,
        };

      nextToOpen.Enqueue(window);
    }

    public void OpenWelcomeWindow(bool updated = false)
    {
      nextToOpen.Enqueue(
        new WelcomePage
        {
          ShowAboutPanel = updated
        });
    }

    /// <summary>
    /// SelectNormWindow is shown at once. The rest open through the queue in order: wind window
    /// (manual loads only), project info, then main window.
    /// </summary>
    public void OpenNewWizard()
    {
      var viewModel = FileLoader.NewFile();

      _ = new SelectNormWindow()
        {DataContext = viewModel}.ShowDialog();

      // With automatic loads the geolocation window replaces the seismic tab and the wind window.
      if (viewModel.ModelProject.NormAndCoefficients.AutomaticLoads)
        GeoLocalize.ShowInWindow(new GeoLocalizeViewModel(viewModel));
      else
      {
        ECSeismicPropertyTab.ShowInWindow(viewModel);
        nextToOpen.Enqueue(ECWind.GetWindow(new EcWindViewModel(viewModel)));
      }

      nextToOpen.Enqueue(
        new ProjectInfoWindow
        {
          DataContext = viewModel
        });

      window =
        new MainWindow
        {
          DataContext = viewModel
        };

      nextToOpen.Enqueue(window);
    }

    /// <summary>
    /// Empties the queue, so the startup loop shuts the application down once the current dialog
    /// closes.
    /// </summary>
    public void ClearOpenWindow()
    {
      nextToOpen.Clear();
    }

    public static bool Restart { get; set; }

    private void Application_Exit(object sender, ExitEventArgs e)
    {
      // A null mutex marks the instance that was refused at startup.
      if (singleInstanceMutex == null)
      {
        return;
      }

      SaveSettingsToRegistry();

      // Licence release and stats sending are skipped when Restart is set.
      if (!Restart)
      {
        if (CheckLicence.IsPortableLicence && autoReleaseLicence)
          new CheckLicence().Release();

        Stats.Send();
      }

      singleInstanceMutex.ReleaseMutex();

      // Starts the executable of the assembly containing Diff without a window, passing "-restart"
      // only when Restart is set.
      new Process
      {
        StartInfo =
          {
            Arguments = Restart ? "-restart" : string.Empty,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            FileName = typeof(Diff).Assembly.Location
          }
      }.Start();
    }

    private static string OpenedByDoubleClickedFile(StartupEventArgs e)
    {
      if (!ApplicationDeployment.IsNetworkDeployed)
      {
        return e.Args.Length == 0 ? null : e.Args[0];
      }

      if (AppDomain.CurrentDomain.SetupInformation.ActivationArguments == null)
      {
        return null;
      }

      var args = AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData;
      return args != null && args.Length != 0 ? new Uri(args[0]).LocalPath : null;
    }

    /// <summary>
    /// Out-of-memory and type-loading failures show a specific message first. Every exception is
    /// then logged, and the application exits with code 1.
    /// </summary>
    private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      if (e.Exception is OutOfMemoryException)
      {
        _ = MessageBox.Show(Localization.Properties.Strings.OutOfMemoryException, Localization.Properties.Strings.WindowTitle);
      }
      else if (e.Exception is TypeInitializationException
        || e.Exception is MissingMethodException
        || e.Exception is MissingFieldException
        || e.Exception is FileNotFoundException)
      {
        _ = MessageBox.Show(Localization.Properties.Strings.TypeInitializationException, Localization.Properties.Strings.WindowTitle);
        _ = InternetHelper.OpenUrlInBrowser(
          string.Format(ServerName.Url + "Account/LogOnWithParams?ReturnUrl=%2fHome&" +
                        "UserName={0}",
                        Uri.EscapeDataString(LicenceHelper.User ?? string.Empty)));
      }

      // A failure while logging is swallowed so that Shutdown still runs.
      try
      {
        LogException(e);
      }
      catch (Exception)
      {
      }

      Shutdown(1);
    }

    private static void LogException(DispatcherUnhandledExceptionEventArgs e)
    {
      var ex = e.Exception;
      var builder = new StringBuilder();
      // For an AggregateException the header names the type of its first inner exception.
      if (e.Exception is AggregateException aggregate)
      {
        ex = aggregate.InnerExceptions.FirstOrDefault();
      }
      builder.AppendLine(ex.GetType().ToString());
      builder.AppendLine(string.Format("OS: {0} x{1}", Environment.OSVersion, Environment.Is64BitOperatingSystem ? "64" : "32"));
      builder.AppendLine(string.Format("Process: x{0}", Environment.Is64BitProcess ? "64" : "32"));
      builder.AppendLine(Localization.Properties.Strings.WindowTitle + " " + CalvaRex.Drawer.Model.Version.GetVersion());
      builder.AppendLine();
      // The detail section walks the whole InnerException chain, starting again from the outer
      // exception.
      ex = e.Exception;
      while (ex != null)
      {
        builder.AppendLine(ex.ToString());
        builder.AppendLine();
        builder.AppendLine("---");
        builder.AppendLine();
        ex = ex.InnerException;
      }

      string report = builder.ToString();
      try
      {
        // The response is closed unread. Any exception while sending, including an HTTP error,
        // falls back to writing log.txt beside the assembly.
        SendBugToServer(report).Close();
      }
      catch (Exception)
      {
        //если не получилось отправить дамп ошибки записать в папку с приожением.
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetAssembly(typeof(App)).Location), "log.txt"), report);
      }
    }

    /// <summary>
    /// Builds the multipart body by hand, using a boundary made from the current tick count in hex.
    /// It writes the report as a log.txt file part and LicenceHelper.User as the Author field, then
    /// returns the server response.
    /// </summary>
    public static HttpWebResponse SendBugToServer(string message)
    {
      string url = ServerName.Url + "Home/SendBug";
      var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
      byte[] boundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
      var wr = (HttpWebRequest)WebRequest.Create(url);
      wr.ContentType = "multipart/form-data; boundary=" + boundary;
      wr.Method = "POST";
      wr.KeepAlive = true;
      wr.Credentials = CredentialCache.DefaultCredentials;
      using (Stream rs = wr.GetRequestStream())
      {
        string formdataTemplate = "Content-Disposition: form-data; name=\"message\"\r\n\r\nmessage";
        byte[] formitembytes = Encoding.UTF8.GetBytes(formdataTemplate);
        rs.Write(formitembytes, 0, formitembytes.Length);
        rs.Write(boundaryBytes, 0, boundaryBytes.Length);
        string header = "Content-Disposition: form-data; name=\"message\"; filename=\"log.txt\"\r\nContent-Type: text/txt\r\n\r\n";
        byte[] headerbytes = Encoding.UTF8.GetBytes(header);
        rs.Write(headerbytes, 0, headerbytes.Length);
        byte[] bytes = Encoding.UTF8.GetBytes(message);
        rs.Write(bytes, 0, bytes.Length);
        rs.Write(boundaryBytes, 0, boundaryBytes.Length);
        header = string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n", "Author", LicenceHelper.User);
        headerbytes = Encoding.UTF8.GetBytes(header);
        rs.Write(headerbytes, 0, headerbytes.Length);

        byte[] trailer = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
        rs.Write(trailer, 0, trailer.Length);
      }

      return (HttpWebResponse)wr.GetResponse();
    }

    private static void TextBoxGotFocus(object sender, RoutedEventArgs e)
    {
      if (sender is TextBox textBox)
        textBox.SelectAll();
    }

    /// <summary>
    /// Marking the click handled stops the mouse from placing the caret, which would undo the
    /// SelectAll made on focus.
    /// </summary>
    private static void TextBoxLeftButtonDown(object sender, RoutedEventArgs e)
    {
      if (sender is TextBox textBox
          && !textBox.IsFocused)
      {
        textBox.SelectAll();
        _ = textBox.Focus();
        e.Handled = true;
      }
    }

    /// <summary>
    /// The numpad decimal key is replaced by the culture's separator; under de-DE it types ",". A
    /// TextBox tagged "CustomDecimal" keeps the raw key.
    /// </summary>
    private void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Decimal)
        if ((sender as FrameworkElement)?.Tag as string != "CustomDecimal")
        {
          //замена клавишы Numpad на десятичный разделитель языка
          e.Handled = true;

          // With an empty separator the key is only swallowed.
          if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.Length > 0)
            Keyboard.FocusedElement.RaiseEvent(
              new TextCompositionEventArgs(
                InputManager.Current.PrimaryKeyboardDevice,
                new TextComposition(
                  InputManager.Current,
                  Keyboard.FocusedElement,
                  CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)) 
              { RoutedEvent = TextCompositionManager.TextInputEvent });
        }
    }
  }
}
