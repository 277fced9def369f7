/*
 * Edits one FireProtection draft and on Apply gives it to the selected elements that
 * DefineFire.IsStructural accepts; Types lists every FireProtectionType value for the window to
 * offer.
 */
using System;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Sets the fire protection of the selected walls, beams, pillars and floors.
    /// </summary>
    public partial class DefineFireProtection
    {
        public DefineFireProtection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read once when the type is initialised; all windows share the same array.
        /// </summary>
        public static Array Types { get; } = Enum.GetValues(typeof(FireProtectionType));

        protected override void Load() => part.DataContext = Draft(e => e.FireProtection, new FireProtection());

        protected override void Apply()
        {
            var protection = (FireProtection)part.DataContext;
            Apply(Strings.FireProtectionDefinitions, e =>
            {
                if (DefineFire.IsStructural(e))
                    e.FireProtection = protection;
            });
        }
    }
}
