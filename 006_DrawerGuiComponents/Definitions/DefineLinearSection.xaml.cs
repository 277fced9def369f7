/*
 * Lets the user pick one linear section, timber or steel, and assigns that one object to every
 * selected beam and pillar. Load gives each tab a draft made by Draft from the Section getter and
 * a template that Template picks for that tab's type. SelectTab is then given the same getter.
 * Apply reads the draft of the TabItem shown at that moment and hands Set to the inherited Apply
 * under the window title, so Load must run before Apply.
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
    /// Sets the section of the selected beams and pillars: the draft of the tab selected on OK.
    /// </summary>
    public partial class DefineLinearSection
    {
        public DefineLinearSection()
        {
            InitializeComponent();
        }

        protected override void Load()
        {
            var templates = DataRoot.Instance.Templates.LinearSections;
            // Model.LinearSection is written in full because the part class LinearSection in this
            // namespace would otherwise be found first.
            timber.DataContext = Draft(Section, Template<Model.LinearSection>(templates));
            steel.DataContext = Draft(Section, Template<SteelLinearSection>(templates));
            SelectTab(tabs, Section);
        }

        /// <summary>
        /// A beam's section is taken first; for any element that is neither a beam nor a pillar,
        /// both casts give null and so does the result.
        /// </summary>
        private static object Section(BaseElement e) => (e as Beam)?.LinearSection ?? (e as Pillar)?.LinearSection;

        protected override void Apply()
        {
            // The cast throws InvalidCastException if the selected tab's DataContext is not a
            // Model.LinearSection; Set stores this single object on every element Apply passes it,
            // not one copy per element.
            var section = (Model.LinearSection)((TabItem)tabs.SelectedItem).DataContext;
            Apply(Strings.LinearSectionWindowTitle, e => Set(e, section));
        }

        /// <summary>
        /// Elements that are neither beams nor pillars pass through unchanged.
        /// </summary>
        private static void Set(BaseElement e, Model.LinearSection section)
        {
            if (e is Beam b)
                b.LinearSection = section;
            if (e is Pillar p)
                p.LinearSection = section;
        }

        /// <summary>
        /// Every beam and pillar takes the section imported ones take.
        /// </summary>
        public static void ClearAllSection(DrawerViewModel viewModel) =>
            viewModel.Definition.ApplyToAll(Strings.LinearSectionWindowTitle, e => Set(e, DataRoot.Instance.Templates.LinearSections.First()));
    }
}
