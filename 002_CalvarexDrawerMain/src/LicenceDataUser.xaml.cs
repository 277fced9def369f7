/*
 * A dialog that collects a username and password, and sets Valid only when the user applies with
 * both fields passing validation. Username and Password are created on first use, and their
 * Validate lambdas return null when the value is valid and an error string otherwise. ApplyCommand
 * can run only while neither property reports HasError. Return in UserPreviewKeyDown moves focus
 * onward, while Return in BoxPreviewKeyDown runs ApplyCommand.
 */
using System.Windows;
using System.Windows.Input;
using CalvaRex.Common;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;

namespace Calvarex.Drawer.Main
{
	/// <summary>
	/// Interaction logic for LicenceDataUser.xaml
	/// </summary>
	public partial class LicenceDataUser
	{
		/// <summary>
		/// Only Apply sets this to true, so it stays false when the dialog closes through
		/// CancelClick.
		/// </summary>
		public bool Valid;
		private Property<string> _Username; private Property<string> _Password;
		public LicenceDataUser()
		{
			InitializeComponent();
		}

		public Property<string> Username
		{
			// Three or more characters pass; for example "abc" passes, while "ab" or null gets
			// Strings.InvalidField.
			get { return _Username ?? (_Username = new Property<string>("Username") { Validate = (v) => (v != null && v.Length > 2) ? null : Strings.InvalidField }); }
		}
		public Property<string> Password
		{
			// Six or more characters pass.
			get { return _Password ?? (_Password = new Property<string>("Password") { Validate = (v) => (v != null && v.Length > 5) ? null : Strings.InvalidField }); }
		}

		private void CancelClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		ICommand applyCommand;
		public ICommand ApplyCommand
		{
			get { return applyCommand ?? (applyCommand = new RelayCommand((_) => Apply(), (_) => !Username.HasError && !Password.HasError)); }
		}

		private void Apply()
		{
			Valid = true;
			Close();
		}

		void BoxPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return && ApplyCommand.CanExecute(null))
			{
				ApplyCommand.Execute(null);
				e.Handled = true;
			}
		}



		void UserPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				//move focus to password box
				var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
				UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
				// The null-conditional skips the move when the focused element is not a UIElement.
				keyboardFocus?.MoveFocus(tRequest);

				e.Handled = true;
			}
		}

		private void LicenceDataUser_OnLoaded(object sender, RoutedEventArgs e)
		{
			txtVersion.Text = string.Format(Strings.Version, Version.CommercialVersion);
		}

		private void PasswordForgottenMouseDown(object sender, MouseButtonEventArgs e)
		{
			InternetHelper.OpenUrlInBrowser("http://www.vendor.example/forgot-password/");
		}

		private void UserDetailsMouseDown(object sender, MouseButtonEventArgs e)
		{
			InternetHelper.OpenUrlInBrowser("http://www.vendor.example/registrazione/");
		}
	}
}
