/*
 * Lets the user pick one wall section, XLAM or framework, and assigns it to every selected wall.
 * Load gives each tab a draft from the Section getter and a template of that tab's type, then has
 * SelectTab choose the tab. Apply reads the DataContext of whichever TabItem is selected when OK
 * is pressed and stores that single WallSection on each selected wall. ClearAllSection resets
 * every wall to the first wall section template.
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
    /// Sets the section of the selected walls: the draft of the tab selected on OK.
    /// </summary>
    public partial class DefineWallSection
    {
        public DefineWallSection()
        {
            InitializeComponent();
        }

        protected override void Load()
        {
            var templates = DataRoot.Instance.Templates.WallSections;
            xlam.DataContext = Draft(Section, Template<WallSectionXlam>(templates));
            framework.DataContext = Draft(Section, Template<WallSectionFramework>(templates));
            SelectTab(tabs, Section);
        }

        /// <summary>
        /// Gives null for every element that is not a wall, including beams and floors.
        /// </summary>
        private static object Section(BaseElement e) => (e as Wall)?.WallSection;

        protected override void Apply()
        {
            // The cast throws InvalidCastException if the selected tab's draft is not a
            // WallSection; switching tabs before OK discards the other tab's edits.
            var section = (WallSection)((TabItem)tabs.SelectedItem).DataContext;
            Apply(Strings.WallSectionWindowTitle, e =>
            {
                if (e is Wall w)
                    w.WallSection = section;
            });
        }

        /// <summary>
        /// Every wall takes the section new walls take.
        /// </summary>
        public static void ClearAllSection(DrawerViewModel viewModel) => viewModel.Definition.ApplyToAll(Strings.WallSectionWindowTitle, e =>
        {
            // First() throws InvalidOperationException when WallSections is empty; otherwise every
            // wall receives the same template object, not a copy.
            if (e is Wall w)
                w.WallSection = DataRoot.Instance.Templates.WallSections.First();
        });
    }
}
