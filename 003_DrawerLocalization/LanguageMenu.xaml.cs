namespace CalvaRex.Drawer.Localization
{
    /// <summary>
    /// Lists the languages of LanguageManager, with the current one selected.
    /// </summary>
    public partial class LanguageMenu
    {
        public LanguageMenu()
        {
            InitializeComponent();
            languages.ItemsSource = LanguageManager.Languages;
            languages.SelectedItem = LanguageManager.CurrentLanguage;
        }

        /// <summary>
        /// Sets the selected language. True when it differs from the current one, so the program
        /// must restart to show it.
        /// </summary>
        public bool Apply()
        {
            var selected = (LanguageDescriptor)languages.SelectedItem;
            if (selected == null || selected == LanguageManager.CurrentLanguage)
                return false;
            LanguageManager.SetNewCurrentLanguage(selected.Code);
            return true;
        }
    }
}
