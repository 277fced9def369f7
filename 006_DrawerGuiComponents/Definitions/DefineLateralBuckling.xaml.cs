/*
 * Edits one nullable lateral buckling length for the selected beams, held in a Box, and writes it
 * to each of them on Apply; ClearAllSection sets the length of every beam to null.
 */
using System.Linq;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Sets the lateral buckling length of the selected beams.
    /// </summary>
    public partial class DefineLateralBuckling
    {
        public DefineLateralBuckling()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Example: selected beams with lengths null, 2.5 and 3.0 show 2.5, and OK writes 2.5 to
        /// all three; when no beam has a length, the box holds null.
        /// </summary>
        protected override void Load() =>
            part.DataContext = new Box<double?> { Value = Definition.SelectedElements.OfType<Beam>().Select(b => b.LateralBucklingLength).FirstOrDefault(l => l != null) };

        protected override void Apply()
        {
            var length = ((Box<double?>)part.DataContext).Value;
            Apply(Strings.LateralBucklingWindowTitle, e =>
            {
                if (e is Beam b)
                    b.LateralBucklingLength = length;
            });
        }

        public static void ClearAllSection(DrawerViewModel viewModel) => viewModel.Definition.ApplyToAll(Strings.LateralBucklingWindowTitle, e =>
        {
            if (e is Beam b)
                b.LateralBucklingLength = null;
        });
    }
}
