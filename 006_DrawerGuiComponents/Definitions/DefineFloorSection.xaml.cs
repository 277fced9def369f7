/*
 * Keeps one section draft per kind of floor section, each on its own tab. On Apply, the draft of
 * the tab selected at that moment goes to every selected floor, and the drafts on the other tabs
 * are dropped. Load also passes the tab control and the section reader to SelectTab.
 */
using System.Linq;
using System.Windows.Controls;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Data;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Sets the section of the selected floors: the draft of the tab selected on OK.
    /// </summary>
    public partial class DefineFloorSection
    {
        public DefineFloorSection()
        {
            InitializeComponent();
        }

        protected override void Load()
        {
            var templates = DataRoot.Instance.Templates.FloorSections;
            beams.DataContext = Draft(Section, Template<FloorSectionBeams>(templates));
            laminar.DataContext = Draft(Section, Template<FloorSectionLaminar>(templates));
            xlam.DataContext = Draft(Section, Template<FloorSectionXlam>(templates));
            SelectTab(tabs, Section);
        }

        private static object Section(BaseElement e) => (e as Floor)?.FloorSection;

        protected override void Apply()
        {
            // SelectedItem must be a TabItem whose DataContext is a FloorSection.
            var section = (FloorSection)((TabItem)tabs.SelectedItem).DataContext;
            Apply(Strings.FloorSectionWindowTitle, e =>
            {
                if (e is Floor f)
                    f.FloorSection = section;
            });
        }

        /// <summary>
        /// Every floor takes the section imported floors take.
        /// </summary>
        public static void ClearAllSection(DrawerViewModel viewModel) => viewModel.Definition.ApplyToAll(Strings.FloorSectionWindowTitle, e =>
        {
            // Every floor shares the first template object itself; First throws when the template
            // list is empty.
            if (e is Floor f)
                f.FloorSection = DataRoot.Instance.Templates.FloorSections.First();
        });
    }
}
