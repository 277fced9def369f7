/*
 * Edits one FireExposure draft, read from the Fire of any selected element, and on Apply gives it
 * only to the selected structural elements.
 */
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Sets the fire exposure of the selected walls, beams, pillars and floors.
    /// </summary>
    public partial class DefineFire
    {
        public DefineFire()
        {
            InitializeComponent();
        }

        protected override void Load() => part.DataContext = Draft(e => e.Fire, new FireExposure());

        protected override void Apply()
        {
            var fire = (FireExposure)part.DataContext;
            Apply(Strings.FireDefinition, e =>
            {
                if (IsStructural(e))
                    e.Fire = fire;
            });
        }

        /// <summary>
        /// Also used by DefineFireProtection; only these four kinds accept fire settings.
        /// </summary>
        internal static bool IsStructural(BaseElement e) => e is Wall || e is Beam || e is Pillar || e is Floor;
    }
}
