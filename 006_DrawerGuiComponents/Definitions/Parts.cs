/*
 * Code-behind for the small XAML parts that edit definition drafts. Most classes only load their
 * markup, and each gets the object it edits through DataContext, which the Define windows set in
 * Load. FloorLoad exposes the LoadCategory values for binding. The two connection parts replace
 * their own DataContext with ModelCopy.Copy of the catalogue item picked in a ComboBox.
 */
using System;
using System.Windows.Controls;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The parts of the definition contents, each editing the draft that is its DataContext.
    /// WallLoad also edits the loads of lines, which are in kN/m too.
    /// </summary>
    public partial class WallLoad
    {
        public WallLoad()
        {
            InitializeComponent();
        }
    }

    public partial class FloorLoad
    {
        public FloorLoad()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Enum.GetValues is evaluated once for the class and returns the LoadCategory values
        /// ordered by their numeric value; every FloorLoad binds to this same array.
        /// </summary>
        public static Array Categories { get; } = Enum.GetValues(typeof(LoadCategory));
    }

    public partial class WallXlamTab
    {
        public WallXlamTab()
        {
            InitializeComponent();
        }
    }

    public partial class WallXlamPropertyTab
    {
        public WallXlamPropertyTab()
        {
            InitializeComponent();
        }
    }

    public partial class WallFrameworkTab
    {
        public WallFrameworkTab()
        {
            InitializeComponent();
        }
    }

    public partial class FloorBeamsFrameworkTab
    {
        public FloorBeamsFrameworkTab()
        {
            InitializeComponent();
        }
    }

    public partial class FloorLaminarFrameworkTab
    {
        public FloorLaminarFrameworkTab()
        {
            InitializeComponent();
        }
    }

    public partial class FloorXlamFrameworkTab
    {
        public FloorXlamFrameworkTab()
        {
            InitializeComponent();
        }
    }

    public partial class LinearSection
    {
        /// <summary>
        /// This class name hides Model.LinearSection throughout this namespace, which is why the
        /// Define windows spell the model type in full.
        /// </summary>
        public LinearSection()
        {
            InitializeComponent();
        }
    }

    public partial class SteelLinearSectionDefinition
    {
        public SteelLinearSectionDefinition()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Picking a catalogue connection makes a copy of it the draft.
    /// </summary>
    public partial class ShearConnection
    {
        public ShearConnection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender must be a ComboBox. Because DataContext is replaced rather than edited, the
        /// window must read DataContext again at OK, since a reference kept from Load would miss
        /// the pick. A cleared selection passes null straight to ModelCopy.Copy.
        /// </summary>
        private void OnPick(object sender, SelectionChangedEventArgs e) => DataContext = ModelCopy.Copy(((ComboBox)sender).SelectedItem);
    }

    public partial class TractionConnection
    {
        public TractionConnection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Same rule as ShearConnection.OnPick: the window has to read DataContext after the pick.
        /// </summary>
        private void OnPick(object sender, SelectionChangedEventArgs e) => DataContext = ModelCopy.Copy(((ComboBox)sender).SelectedItem);
    }
}
