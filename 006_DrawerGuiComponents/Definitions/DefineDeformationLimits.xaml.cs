/*
 * Loads a draft of deflection limits from the selected beams and floors, with a new
 * DeformationLimits as fallback, and on Apply gives that one object to every selected beam and
 * floor; other selected elements stay unchanged.
 */
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Sets the deflection limits of the selected beams and floors.
    /// </summary>
    public partial class DefineDeformationLimits
    {
        public DefineDeformationLimits()
        {
            InitializeComponent();
        }

        protected override void Load() =>
            part.DataContext = Draft(e => (e as Beam)?.DeformationLimits ?? (e as Floor)?.DeformationLimits, new DeformationLimits());

        protected override void Apply()
        {
            var limits = (DeformationLimits)part.DataContext;
            Apply(Strings.DeformationLimitsWindowTitle, e =>
            {
                if (e is Beam b)
                    b.DeformationLimits = limits;
                if (e is Floor f)
                    f.DeformationLimits = limits;
            });
        }
    }
}
