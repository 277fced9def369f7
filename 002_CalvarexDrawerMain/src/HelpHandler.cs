/*
 * Opens the compiled HTML help at the topic for whatever element received the Help command (F1 by
 * default). The static constructor binds that command on every FrameworkElement to Executed, which
 * walks up the visual tree for an element carrying a help string. If none has one, it picks a
 * topic from the type of the topmost element: the selected ribbon tab for MainWindow, the view
 * model for a catalog container, or the content type for other windows. Open then prefixes the
 * topic with the language folder. Init is empty; calling it only forces the static constructor,
 * and so the binding, to run.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.GuiComponents;
using CalvaRex.Drawer.Localization;
using CalvaRex.Drawer.ViewModel.Catalog;
using Forms = System.Windows.Forms;

namespace Calvarex.Drawer.Main
{
    internal static class HelpHandler
    {
        /// <summary>
        /// A class-level binding covers every FrameworkElement in the program, so no element needs
        /// its own Help binding.
        /// </summary>
        static HelpHandler()
        {
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement),
                new CommandBinding(ApplicationCommands.Help, Executed));
        }

        /// <summary>
        /// The topic is prefixed with the language code, cut before any region part and
        /// upper-cased: "it-IT" with "page.html" becomes "IT/page.html". A null path yields just
        /// "IT/".
        /// </summary>
        public static void Open(string path = null)
        {
            string language = LanguageManager.CurrentLanguage.Code;
            int idx = language.IndexOf('-');
            if (idx > 0)
                language = language.Substring(0, idx);
            path = $"{language.ToUpperInvariant()}/{path}";
            Forms.Help.ShowHelp(null, "documents\\" + "TorreVex" + ".chm", path);
        }

        private static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string url = null;
            // previous ends as the last element checked; when no help string is found, it is the
            // top of the walk, which the fallbacks below inspect. The walk also stops early when a
            // parent is not a FrameworkElement.
            FrameworkElement current = sender as FrameworkElement;
            FrameworkElement previous = current;
            while (current != null)
            {
                url = HelpProvider.GetHelpString(current);
                if (url != null)
                    break;
                previous = current;
                current = VisualTreeHelper.GetParent(current) as FrameworkElement;
            }
            // These branches are exclusive, so a root that is a MainWindow never reaches the
            // general Window mapping. Within a branch, when more than one check matches, the last
            // one wins.
            if (url == null && previous is MainWindow)
            {
                // The topic follows the ribbon tab selected at that moment, not the focused
                // control.
                object item = ((MainWindow)previous).ribbon.SelectedItem;
                if (item is RibbonTabDraw)
                    url = "2Disegna.html";
                if (item is RibbonTabProperties)
                    url = "5ProprietaProgetto.html";
                if (item is RibbonTabReport)
                    url = "7Analisi.html";
                if (item is RibbonTabTools)
                    url = "4Definisci.html";
                if (item is RibbonTabCompute)
                    url = "6Valida.html";
                if (item is RibbonTabVerification)
                    url = "7Analisi.html";
                if (item is RibbonTabView)
                    url = "3Vista.html";
            }
            else if (url == null && previous is CatalogTabContainer)
            {
                // Catalog tabs are told apart only by the type of their DataContext view model.
                if (previous.DataContext is WoodCatalogViewModel)
                    url = "4Definisci.html#Wood";
                if (previous.DataContext is CladdingCatalogViewModel)
                    url = "4Definisci.html#Panels";
                if (previous.DataContext is ConnectorCatalogViewModel)
                    url = "4Definisci.html#Connectors";
                if (previous.DataContext is AnchorsCatalogViewModel)
                    url = "4Definisci.html#ConcreteAnchors";
                if (previous.DataContext is XlamCatalogViewModel)
                    url = "4Definisci.html#Xlam";
                if (previous.DataContext is ConnectionElementsCatalogViewModel)
                    url = "4Definisci.html#Anchors";
                if (previous.DataContext is SteelCatalogViewModel)
                    url = "4Definisci.html#SteelSections";
            }
            else if (url == null && previous is Window)
            {
                // Dialog windows are matched on the type of their Content, and several content
                // types share one topic.
                Window window = (Window)previous;
                if (window.Content is SeismicClassificationWindow)
                    url = "7Analisi.html#SeismicClassification";
                if (window.Content is DefineWallLoad)
                    url = "4Definisci.html#WallLoads";
                if (window.Content is WallLoad)
                    url = "4Definisci.html#WallLoads";
                if (window.Content is DefineWallSection)
                    url = "4Definisci.html#TypeOfWall";
                if (window.Content is WallFrameworkTab)
                    url = "4Definisci.html#TypeOfWall";
                if (window.Content is WallXlamPropertyTab)
                    url = "4Definisci.html#TypeOfWall";
                if (window.Content is WallXlamTab)
                    url = "4Definisci.html#TypeOfWall";
                if (window.Content is DefineFloorLoad)
                    url = "4Definisci.html#FloorLoads";
                if (window.Content is FloorLoad)
                    url = "4Definisci.html#FloorLoads";
                if (window.Content is DefineLinearSection)
                    url = "4Definisci.html#WoodSections";
                if (window.Content is LinearSection)
                    url = "4Definisci.html#WoodSections";
                if (window.Content is SteelLinearSectionDefinition)
                    url = "4Definisci.html#WoodSections";
                if (window.Content is DefineConnection)
                    url = "4Definisci.html#Connections";
                if (window.Content is TractionConnection)
                    url = "4Definisci.html#Connections";
                if (window.Content is ShearConnection)
                    url = "4Definisci.html#Connections";
                if (window.Content is FloorBeamsFrameworkTab)
                    url = "4Definisci.html#TypeOfFloor";
                if (window.Content is DefineFloorSection)
                    url = "4Definisci.html#TypeOfFloor";
                if (window.Content is FloorLaminarFrameworkTab)
                    url = "4Definisci.html#TypeOfFloor";
                if (window.Content is FloorXlamFrameworkTab)
                    url = "4Definisci.html#TypeOfFloor";
                if (window.Content is DefineLateralBuckling)
                    url = "4Definisci.html#BeamBuckling";
                if (window.Content is DefineVibration)
                    url = "4Definisci.html#Vibration";
                if (window.Content is DefineDeformationLimits)
                    url = "4Definisci.html#DeflectionLimits";
                if (window.Content is DefineLinearLoad)
                    url = "4Definisci.html#Lineloads";
                if (window.Content is Versioning)
                    url = "1File.html#Milestones";
            }
            // When nothing matched, url stays null and Open shows only the language prefix.
            Open(url);
        }

        public static void Init() { }
    }
}
