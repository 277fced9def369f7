using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using RssReader.Annotations;
using CalvaRex.Common;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.Localization;
using CalvaRex.Drawer.Model.Data;
using CalvaRex.Drawer.ViewModel;

namespace Calvarex.Drawer.Main
{
	// Classe: WelcomePage
	// Eredita da: Window
	// Implementa: INotifyPropertyChanged
	public partial class WelcomePage : Window, INotifyPropertyChanged
	{
		private Timer timer;

		private static bool isUpdateExpired;

		private bool firstNavigationDone;

		private Property<string> _MachineName;

		// Costruttore
		public WelcomePage()
		{
			InitializeComponent();
			PropertyChangedEventHandler handler = delegate
			{
				OnPropertyChanged("IsUpdateExpiredVisibility");
			};
			StaticPropertyChanged += handler;
			// Il gestore dell'evento statico terrebbe viva la finestra: lo toglie alla chiusura
			Closed += delegate { StaticPropertyChanged -= handler; };
		}

		// Metodo: OnSourceInitialized
		// Argomenti: EventArgs e
		protected override void OnSourceInitialized(EventArgs e)
		{
			// Chiama il metodo della classe base
			base.OnSourceInitialized(e);
			// Metodo statico che gestisce i problemi di Logitech crash della finestra
			LocalizedWindow.FixLogitechCrash(this);
		}

		// Proprietà: AutoReleaseLicence
		// Tipo: bool
		public bool AutoReleaseLicence
		{
			// Getter:
			// Restituisce la variabile autoReleaseLicence di app
			get
			{
				return ((App)Application.Current).autoReleaseLicence;
			}
			// Setter: Imposta la variabile autoReleaseLicence di app
			set
			{
				((App)Application.Current).autoReleaseLicence = value;
			}
		}

		// Proprietà automatica: ShowAboutPanel
		// Tipo: bool
		// Getter/setter automatici
		public bool ShowAboutPanel { get; set; }
		
		// Proprietà: ShowPersonalArea
		// Tipo: bool
		public bool ShowPersonalArea
		{
			// Getter: Restituisce true se la licenza non è in bulk
			get
			{
				return !CheckLicence.BulkLicence;
			}
		}

		// Metodo evento: WebBrowser_Navigating
		// Argomenti: object sender, NavigatingCancelEventArgs e
		private void WebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
		{
			// Se è il primo caricamento
			if (!firstNavigationDone)
			{
				// Imposta il flag per i prossimi caricamenti di navigazione
				firstNavigationDone = true;
				return;
			}
			// Cancella la navigazione
			e.Cancel = true;
			// Se l'indirizzo non esiste
			if (e.Uri != null && e.Uri.AbsoluteUri.StartsWith("res://ieframe.dll"))
			{
				// Nasconde il browser
				wb.Visibility = Visibility.Hidden;
				return;
			}
			// Apre il browser solo per indirizzi web
			if (e.Uri == null || !e.Uri.IsAbsoluteUri || !IsWebScheme(e.Uri))
			{
				return;
			}
			Process.Start(new ProcessStartInfo
			{
				FileName = e.Uri.AbsoluteUri
			});
		}

		// Metodo: IsWebScheme
		// Argomenti: Uri uri
		private static bool IsWebScheme(Uri uri)
		{
			return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto;
		}

		// Metodo evento: Window_Loaded
		// Argomenti: object sender, RoutedEventArgs e
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Se il sistema è successivo a WinXp
			if (Environment.OSVersion.Version.Major > 5)
			{
				// Imposta l'icona dell'applicazione
				Uri iconUri = new Uri("pack://application:,,,/Icons/app.ico", UriKind.RelativeOrAbsolute);
				Icon = BitmapFrame.Create(iconUri);
			}
			// Legge la licenza e i crediti
			ReadBoxFromFile(LicenceBox, "documents\\Licence.rtf");
			ReadBoxFromFile(CreditsBox, "documents\\Credits.rtf");
			wb.Navigated += delegate(object s, NavigationEventArgs ee)
			{
				// Se l'indirizzo è non valido
				dynamic document = wb.Document;
				var uri = document.url;
				if (uri is string && ((string)uri).StartsWith("res://ieframe.dll"))
				{
					// Nasconde il browser
					wb.Visibility = Visibility.Hidden;
				}
			};
			// Naviga verso l'indirizzo in base alla lingua
			if (LanguageManager.CurrentLanguage.Type == LanguageDescriptorType.Italian)
			{
				wb.Navigate(new Uri(new Uri(ServerName.Url), "/TTB/WelcomePageIT"));
			}
			else
			{
				wb.Navigate(new Uri(new Uri(ServerName.Url), "/TTB/WelcomePageEN"));
			}
			// Crea un background worker
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += delegate
			{
				// Imposta la cultura attuale
				LanguageManager.SetCurrentThreadCulture();
				// Carica la parte atmosferica di default
				_ = DataRoot.Instance.AtmosphericInfo.CoastDistances;
			};
			backgroundWorker.RunWorkerAsync();
			// Se visualizza l'about
			if (ShowAboutPanel)
			{
				OpenAboutPanel(null, null);
			}
			// Crea il timer di aggiornamento
			timer = new Timer(delegate
			{
				// Aggiorna le proprietà
				OnPropertyChanged("NewVersionAvailable");
				OnPropertyChanged("NewVersionChecking");
				OnPropertyChanged("NewVersionDownloading");
				OnPropertyChanged("VersionUpToDate");
			}, null, 1000, 1000);
		}

		// Metodo evento: Window_Closed
		// Argomenti: object sender, EventArgs e
		private void Window_Closed(object sender, EventArgs e)
		{
			// Se il timer non è vuoto
			if (timer != null)
			{
				// Dealloca il timer e lo imposta a vuoto
				timer.Dispose();
				timer = null;
			}
		}

		// Metodo: ReadBoxFromFile
		// Argomenti: RichTextBox box, string path
		private void ReadBoxFromFile(RichTextBox box, string path)
		{
			try
			{
				// Componone il percorso del file
				string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				string fullPath = Path.Combine(directoryName, path);
				// Se il file esiste
				if (File.Exists(fullPath))
				{
					// Legge il file RTF e lo carica nella casella
					using (FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
						box.Selection.Load(fileStream, DataFormats.Rtf);
				}
				else
				{
					// File non trovato
					box.AppendText($"ERROR: File {fullPath} not found!");
				}
			}
			catch (Exception ex)
			{
				// Errore aperto file
				box.AppendText(ex.Message);
			}
		}

		// Metodo evento: NewProjectClick
		// Argomenti: object sender, RoutedEventArgs e
		private void NewProjectClick(object sender, RoutedEventArgs e)
		{
			// Nasconde la finestra
			App app = (App)Application.Current;
			Hide();
			// Apre la nuova finestra
			app.OpenNewWizard();
			Close();
		}

		// Metodo evento: NewEmptyProjectClick
		// Argomenti: object sender, RoutedEventArgs e
		private void NewEmptyProjectClick(object sender, RoutedEventArgs e)
		{
			((App)Application.Current).OpenMainWindow(FileLoader.NewFile());
			// Chiude la finestra
			Close();
		}

		// Metodo evento: ExitClick
		// Argomenti: object sender, RoutedEventArgs e
		private void ExitClick(object sender, RoutedEventArgs e)
		{
			// Chiude la finestra
			Close();
		}

		// Metodo evento: OpenProjectClick
		// Argomenti: object sender, RoutedEventArgs e
		private void OpenProjectClick(object sender, RoutedEventArgs e)
		{
			// Apre la finestra di dialogo per selezionare il file da aprire
			DrawerViewModel drawerViewModel = FileLoader.Open();
			// Se non è stato scelto alcun file
			if (drawerViewModel == null)
			{
				return;
			}
			((App)Application.Current).OpenMainWindow(drawerViewModel);
			Close();
		}

		// Metodo evento: OpenAboutPanel
		private void OpenAboutPanel(object sender, RoutedEventArgs e)
		{
			SettingsPanel.Visibility = Visibility.Hidden;
			AboutPanel.Visibility = Visibility.Visible;
			NewsPanel.Visibility = Visibility.Hidden;
		}

		// Metodo evento: OpenSettingsPanel
		private void OpenSettingsPanel(object sender, RoutedEventArgs e)
		{
			SettingsPanel.Visibility = Visibility.Visible;
			AboutPanel.Visibility = Visibility.Hidden;
			NewsPanel.Visibility = Visibility.Hidden;
		}

		// Metodo evento: BackToNewsClick
		// Argomenti: object sender, RoutedEventArgs e
		private void BackToNewsClick(object sender, RoutedEventArgs e)
		{
			SettingsPanel.Visibility = Visibility.Hidden;
			NewsPanel.Visibility = Visibility.Visible;
			AboutPanel.Visibility = Visibility.Hidden;
		}

		// Proprietà con getter: Version
		// Tipo: string
		public string Version => string.Format(CalvaRex.Drawer.Localization.Properties.Strings.Version, CalvaRex.Drawer.Model.Version.CommercialVersion);

		// Proprietà con getter: Licence
		// Tipo: string
		public string Licence => new CheckLicence().GetLicenceInfo();

		// Proprietà con getter: VersionUpToDate
		// Tipo: Visibility
		public Visibility VersionUpToDate
		{
			// Getter: 
			// Restituisce Visibility.Hidden se non è aggiornato altrimenti il Visivility.Visible
			get
			{
				if (!CheckLicence.IsUpToDate)
				{
					return Visibility.Hidden;
				}
				return Visibility.Visible;
			}
		}

		// Proprietà con getter: NewVersionAvailable
		// Tipo: Visibility
		public Visibility NewVersionAvailable
		{
			// Getter: 
			// Restituisce Visibility.Hidden se non è disponibile altrimenti il Visivility.Visible
			get
			{
				if (!CheckLicence.IsUpdateAvailable)
				{
					return Visibility.Hidden;
				}
				return Visibility.Visible;
			}
		}

		// Proprietà con getter: NewVersionChecking
		// Tipo: Visibility
		public Visibility NewVersionChecking
		{
			// Getter: 
			// Restituisce Visibility.Collapsed se non è in fase di check altrimenti il Visivility.Visible
			get
			{
				if (!CheckLicence.IsCheckingUpdate)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		// Proprietà con getter: NewVersionDownloading
		// Tipo: Visibility
		public Visibility NewVersionDownloading
		{
			// Getter: 
			// Restituisce Visibility.Collapsed se non è in fase di download altrimenti il Visivility.Visible
			get
			{
				if (!CheckLicence.IsDownloadingUpdate)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		// Proprietà con getter: IsPortableLicence
		// Tipo: Visibility
		public Visibility IsPortableLicence
		{
			// Getter: 
			// Restituisce Visibility.Collapsed se non portabile altrimenti il Visivility.Visible
			get
			{
				if (!CheckLicence.IsPortableLicence)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		// Proprietà con getter: IsUpdateExpired
		// Tipo: bool
		public static bool IsUpdateExpired
		{
			// Getter: restituisce l'ultimo stato della variabile privata
			get
			{
				return isUpdateExpired;
			}
			// Setter: 
			// Imposta lo stato della variabile privata
			set
			{
				isUpdateExpired = value;
				// Se è registrato un handler
				if (StaticPropertyChanged != null)
				{
					// Segnala il cambio di stato
					StaticPropertyChanged(null, new PropertyChangedEventArgs("IsUpdateExpired"));
				}
			}
		}

		// Proprietà con getter: IsUpdateExpiredVisibility
		// Tipo: Visibility
		public Visibility IsUpdateExpiredVisibility
		{
			// Getter: 
			// Restituisce Visibility.Collapsed se scaduto altrimenti il Visivility.Visible
			get
			{
				if (!IsUpdateExpired)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		// Metodo evento: SendFeedbackClick
		// Argomenti: object sender, RoutedEventArgs e
		private void SendFeedbackClick(object sender, RoutedEventArgs e)
		{
			// Apre la pagina di feedback
			InternetHelper.OpenUrlInBrowser("https://vendor.example/feedback-buildings/");
		}

		// Metodo evento: TextBox_RequestNavigate
		// Argomenti: object sender, RequestNavigateEventArgs e
		private void TextBox_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Apre il browser con il link selezionato
			InternetHelper.OpenUrlInBrowser(e.Uri.AbsoluteUri);
		}
	    
		// Metodo evento: RecentClick 
		// Argomenti: object sender, RoutedEventArgs e
		private void RecentClick(object sender, RoutedEventArgs e)
		{
			// Apre il file preso dai recenti
			DrawerViewModel drawerViewModel = FileLoader.Open((sender as Control).DataContext as string);
			// Se non è stato aperto alcun file
			if (drawerViewModel == null)
			{
				return;
			}
			((App)Application.Current).OpenMainWindow(drawerViewModel);
			// Chiude la finestra
			Close();
		}

		// Metodo evento: OpenHelpClick 
		// Argomenti: object sender, RoutedEventArgs e
		private void OpenHelpClick(object sender, RoutedEventArgs e)
		{
			HelpHandler.Open();
		}

		// Evento: PropertyChanged
		// Tipo: PropertyChangedEventArgs
		public event PropertyChangedEventHandler PropertyChanged;

		// Evento statico: StaticPropertyChanged
		// Tipo: PropertyChangedEventArgs
		private static event PropertyChangedEventHandler StaticPropertyChanged;

		// Metodo: OnPropertyChanged 
		// Argomenti: string propertyName
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Lancia l'evento PropertyChanged passando come argomenti il nome della proprietà
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		// Metodo evento: UpdateNowClick 
		// Argomenti: object sender, RoutedEventArgs e
		private void UpdateNowClick(object sender, RoutedEventArgs e)
		{
			// Setta la proprietà pubblica di app per riavviare l'applicazione alla chiusura
			App.Restart = true;
			// Chiude tutto
			Application.Current.Shutdown();
		}

		// Proprietà con getter e setter: MachineName
		// Tipo: Property<string>
		public Property<string> MachineName
		{
			// Getter: restituisce la proprietà, creandola con il nome del proprietario della licenza
			get
			{
				return _MachineName ?? (_MachineName = new Property<string>("MachineName", CheckLicence.GetLicenceOwnerName()));
			}
		}

		// Metodo evento: ApplyClick 
		// Argomenti: object sender, RoutedEventArgs e
		private void ApplyClick(object sender, RoutedEventArgs e)
		{
			// Se il nome del PC è cambiato
			if (MachineName.Value != CheckLicence.GetLicenceOwnerName())
			{
				// Imposta il pc nel registro
				CheckLicence.SetPcName(MachineName.Value);
			}
			// Se il cambio lingua richiede un riavvio
			if (languageMenu.Apply())
			{
				// Riavvia l'applicazione
				App.Restart = true;
				Application.Current.Shutdown();
				return;
			}
			// Torna al pagina delle news senza chiudere la finestra
			BackToNewsClick(null, null);
		}

		// Metodo evento: ReleaseLicenceClick 
		// Argomenti: object sender, RoutedEventArgs e
		private void ReleaseLicenceClick(object sender, RoutedEventArgs e)
		{
			// Rilascia la licenza e chiude l'applicazione
			CheckLicence checkLicence = new CheckLicence();
			if (checkLicence.Release())
			{
				Application.Current.Shutdown();
			}
		}

		// Metodo evento: UserDetailsClick 
		// Argomenti: object sender, RoutedEventArgs e
		private void UserDetailsClick(object sender, RoutedEventArgs e)
		{
			// Apre il sito del server per accedere alla pagina di personalizzazione dell'account
			InternetHelper.OpenUrlInBrowser(string.Format(ServerName.Url + "Account/LogOnWithParams?UserName={0}", Uri.EscapeDataString(LicenceHelper.User)));
		}

		// Metodo evento: DemoInfoClick 
		// Argomenti: object sender, MouseButtonEventArgs e
		private void DemoInfoClick(object sender, MouseButtonEventArgs e)
		{
			// Apre il link site internet nel browser
			Process.Start(CalvaRex.Drawer.Localization.Properties.Strings.DemoWndLink);
		}
	}
}
