using System.Linq;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Puts the selected elements in a group; an empty name takes them out of any.
    /// </summary>
    public partial class DefineGroup
    {
        public DefineGroup()
        {
            InitializeComponent();
        }

        protected override void Load() =>
            part.DataContext = new Box<string> { Value = Definition.SelectedElements.Select(e => e.Group).FirstOrDefault(g => g != null) };

        protected override void Apply()
        {
            var group = ((Box<string>)part.DataContext).Value;
            Apply(Strings.GroupWindowTitle, e => e.Group = string.IsNullOrWhiteSpace(group) ? null : group);
        }

        public static void ClearAllSection(DrawerViewModel viewModel) => viewModel.Definition.ApplyToAll(Strings.GroupWindowTitle, e => e.Group = null);
    }
}
