/*
 * Builds the item lists of the catalogue windows from the template data. The base class walks
 * every object reachable from DataRoot.Instance.Templates, each subclass picks or derives the
 * objects of its kind, and the base class then drops nulls and duplicates. A subclass may
 * therefore return null to mean that there is no item. The slot catalogue is the only one that
 * writes back: it gives picked profiles to the selected walls through DrawerViewModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Data;

namespace CalvaRex.Drawer.ViewModel.Catalog
{
    /// <summary>
    /// A catalogue window's content: the products of one kind found in the catalogue data, each
    /// listed once.
    /// </summary>
    public abstract class CatalogViewModel
    {
        /// <summary>
        /// True when the window lets the user pick an item.
        /// </summary>
        public bool IsSelectionEnabled { get; set; }

        public DrawerViewModel DrawerViewModel { get; set; }

        /// <summary>
        /// Recomputed on every read by walking the whole template graph; items whose
        /// ModelCopy.ToJson texts are equal are listed once, and the first in walk order is kept.
        /// </summary>
        public IEnumerable<object> Items => Select(Walk(DataRoot.Instance.Templates)).Where(i => i != null).GroupBy(ModelCopy.ToJson).Select(g => g.First()).ToArray();

        protected abstract IEnumerable<object> Select(IEnumerable<object> data);

        /// <summary>
        /// Every object reachable from root through collections and model-object properties.
        /// </summary>
        private static IEnumerable<object> Walk(object root)
        {
            var seen = new HashSet<object>();
            var stack = new Stack<object>(new[] { root });
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                // Strings are skipped before the IEnumerable test, so their characters are never
                // walked; seen uses each object's Equals, so cycles end and an object reached
                // twice appears only once.
                if (current == null || current is string || current.GetType().IsValueType || !seen.Add(current))
                    continue;
                yield return current;
                // A collection contributes its elements but not its own properties; any other
                // object contributes the values of its public, non-indexed properties of reference
                // type, read through their getters.
                var children = current is IEnumerable list ? list.Cast<object>()
                    : current.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.GetIndexParameters().Length == 0 && !p.PropertyType.IsValueType && p.PropertyType != typeof(string))
                        .Select(p => p.GetValue(current));
                // Children come off the stack in reverse order, so the walk goes depth-first from
                // the last child.
                foreach (var child in children)
                    stack.Push(child);
            }
        }
    }

    public class WoodCatalogViewModel : CatalogViewModel
    {
        protected override IEnumerable<object> Select(IEnumerable<object> data) => data.OfType<Wood>();
    }

    public class CladdingCatalogViewModel : CatalogViewModel
    {
        /// <summary>
        /// True when picking a board also asks for its thickness.
        /// </summary>
        public bool AskForThickness { get; set; }

        /// <summary>
        /// Each cladding side yields its material; a side without one gives null, which the base
        /// class drops.
        /// </summary>
        protected override IEnumerable<object> Select(IEnumerable<object> data) => data.OfType<CladdingSide>().Select(c => c.CladdingMaterial);
    }

    public class XlamCatalogViewModel : CatalogViewModel
    {
        protected override IEnumerable<object> Select(IEnumerable<object> data) => data.OfType<Xlam>();
    }

    public class ConnectorCatalogViewModel : CatalogViewModel
    {
        protected override IEnumerable<object> Select(IEnumerable<object> data) => data.OfType<Connector>();
    }

    public class SteelCatalogViewModel : CatalogViewModel
    {
        protected override IEnumerable<object> Select(IEnumerable<object> data) => data.OfType<SteelProfile>();
    }

    /// <summary>
    /// The anchors (threaded rods, screws, chemical anchors) the connection elements fix with.
    /// </summary>
    public class AnchorsCatalogViewModel : CatalogViewModel
    {
        /// <summary>
        /// Every hold-down, angle bracket and Airtech profile yields two entries, its anchor and
        /// its chemical anchor, both with the product's producer; other catalogue items yield none.
        /// </summary>
        protected override IEnumerable<object> Select(IEnumerable<object> data) => data.OfType<CatalogItem>().SelectMany(i =>
            i is HoldDown h ? new[] { Anchor(h.LocalizedAnchor, h.AnchorCode, i), Anchor(h.LocalizedChemicalAnchor, h.ChemicalCode, i) }
            : i is AngleBracket b ? new[] { Anchor(b.LocalizedNailHorizontal, b.AnchorCode, i), Anchor(b.LocalizedChemicalAnchor, b.ChemicalCode, i) }
            : i is AirtechProfile a ? new[] { Anchor(a.LocalizedAnchor, a.AnchorCode, i), Anchor(a.LocalizedChemicalAnchor, a.ChemicalCode, i) }
            : new CatalogItem[0]);

        /// <summary>
        /// An empty name or the value "NO" means there is no anchor: the result is null, which the
        /// base class removes.
        /// </summary>
        private static CatalogItem Anchor(string name, string code, CatalogItem from) =>
            string.IsNullOrEmpty(name) || name == "NO" ? null : new CatalogItem { LocalizedName = name, Code = code, Producer = from.Producer };
    }

    /// <summary>
    /// The slot profiles: those of the Airtech shear connections.
    /// </summary>
    public class SlotCatalogViewModel : CatalogViewModel
    {
        /// <summary>
        /// With selection enabled, the selected walls take the catalogue's shear connection on the
        /// picked profile, as one action.
        /// </summary>
        public AirtechProfile Picked
        {
            // The getter always returns null; only the setter acts.
            get => null;
            set
            {
                if (!IsSelectionEnabled || value == null)
                    return;
                // First throws when no shear connection template has the picked profile as its
                // Airtech; the one object returned by ModelCopy.Copy is given to every selected
                // wall.
                var connection = ModelCopy.Copy(DataRoot.Instance.Templates.ShearConnections.First(c => c.AirtechInConnection?.Airtech == value));
                DrawerViewModel.Definition.Apply(Strings.SlotProfileWindowTitle, e =>
                {
                    if (e is Wall w)
                        w.ShearConnection = connection;
                });
            }
        }

        protected override IEnumerable<object> Select(IEnumerable<object> data) => data.OfType<AirtechProfile>();
    }

    /// <summary>
    /// The hold-downs, plates, strap ties, brackets and profiles of the connections, filtered by
    /// kind with the Show flags; a product (producer and code) fixed in several ways is listed once.
    /// </summary>
    public class ConnectionElementsCatalogViewModel : CatalogViewModel
    {
        /// <summary>
        /// Each flag lets one anchor type through the filter in the Shows methods; when all flags
        /// are false the list is empty.
        /// </summary>
        public bool ShowHoldDown { get; set; }
        public bool ShowHoldDownWithGap { get; set; }
        public bool ShowDoubleHoldDown { get; set; }
        public bool ShowTractionPlate { get; set; }
        public bool ShowPullRolledStrapTies { get; set; }
        public bool ShowShearRolledStrapTies { get; set; }
        public bool ShowAngleBracketWoodConcrete { get; set; }
        public bool ShowAngleBracketWoodWood { get; set; }
        public bool ShowGroundShearPlate { get; set; }
        public bool ShowTractionRadicsol { get; set; }
        public bool ShowShearRadicsol { get; set; }
        public bool ShowAirtech { get; set; }

        /// <summary>
        /// Each traction connection shows the first product it holds, checked in the order
        /// hold-down, traction plate, hold-down with gap, strap tie; each shear connection does the
        /// same among bracket, Airtech profile and strap tie. The CatalogItem casts give the ??
        /// chain a single type. A connection that holds none of these gives null, which the base
        /// class drops.
        /// </summary>
        protected override IEnumerable<object> Select(IEnumerable<object> data) =>
            data.OfType<TractionConnection>().Where(c => Shows(c.TractionAnchorType)).Select(c => c.HoldDownInConnection?.HoldDown ?? c.TractionPlateInConnection?.HoldDown
                ?? c.HoldDownWithGapInConnection?.HoldDown ?? c.RolledStrapTieInConnection?.RolledStrapTie)
            .Concat(data.OfType<ShearConnection>().Where(c => Shows(c.ShearAnchorType)).Select(c => (CatalogItem)c.AngleBracketInConnection?.AngleBracket
                ?? (CatalogItem)c.AirtechInConnection?.Airtech ?? c.ShearRolledStrapTieInConnection?.RolledStrapTie))
            .GroupBy(i => new { i?.Producer, i?.Code }).Select(g => g.First());

        private bool Shows(TractionAnchorType type)
        {
            switch (type)
            {
                case TractionAnchorType.RolledStrapTie: return ShowPullRolledStrapTies;
                case TractionAnchorType.SingleHoldDown: return ShowHoldDown;
                case TractionAnchorType.DoubleHoldDown: return ShowDoubleHoldDown;
                case TractionAnchorType.HoldDownWithGap: return ShowHoldDownWithGap;
                // Any other traction anchor type counts as a traction plate.
                default: return ShowTractionPlate;
            }
        }

        private bool Shows(ShearAnchorType type)
        {
            switch (type)
            {
                case ShearAnchorType.RolledStrapTie: return ShowShearRolledStrapTies;
                case ShearAnchorType.AngleBracketOnConcrete: return ShowAngleBracketWoodConcrete;
                case ShearAnchorType.AngleBracketOnWood: return ShowAngleBracketWoodWood;
                case ShearAnchorType.Airtech: return ShowAirtech;
                // Any other shear anchor type counts as a ground shear plate.
                default: return ShowGroundShearPlate;
            }
        }
    }
}
