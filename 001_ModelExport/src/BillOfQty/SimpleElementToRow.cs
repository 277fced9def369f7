/*
 * Builds bill-of-quantities rows from a project's elements by visiting each one and grouping
 * elements whose generated description text is identical into a shared row. Run picks the elements
 * flagged ShowInBoq, sorts them as beams, pillars, floors, walls and then the rest, and calls
 * Accept on each with this visitor. The public Visit overloads choose a section-specific overload
 * from the element's section type. Linear members get weight or volume quantities, while floors
 * and walls get areas. All rows live in the Rows list, which is never cleared, so a second Run
 * call appends to the rows of the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalvaRex.Common;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Data;

namespace ModelExport.BillOfQty
{
    class SimpleElementToRow :IModelVisitor
    {
        /// <summary>
        /// Rows accumulate across every Run call on the same instance. Each row's Id is Rows.Count
        /// + 1 at creation, so Ids run 1, 2, 3 in order of first appearance.
        /// </summary>
        public List<BillOfQtysRow> Rows = new List<BillOfQtysRow>();


        public IEnumerable<BillOfQtysRow> Run(Project modelProject)
        {
            // Elements of any other kind share int.MaxValue. OrderBy is a stable sort, so ties
            // keep their order in the project's Elements list. Sorting first gives beam rows the
            // lowest Ids, followed by pillar, floor and wall rows.
            Func<BaseElement, int>  elementOrder = e =>
            {
                if (e is Beam)
                    return 0;
                if (e is Pillar)
                    return 1;
                if (e is Floor)
                    return 2;
                if (e is Wall)
                    return 3;
                return int.MaxValue;
            };

            // Elements with ShowInBoq false are skipped entirely. An exception thrown inside a
            // Visit stops the loop, and the rows added so far stay in Rows.
            foreach (BaseElement element in modelProject.Elements.Where( e => e.ShowInBoq).OrderBy(elementOrder))
                element.Accept(this);
            // Returns the live list rather than a copy, so callers see any later additions.
            return Rows;
        }

        public void Visit(Beam beam)
        {
            // Steel is checked before circular. Any other section falls to the LinearSection
            // overload, which reads Material, Base and Height.
            if (beam.LinearSection is SteelLinearSection)
                Visit(beam, (SteelLinearSection)beam.LinearSection); 
            else if (beam.LinearSection is CircularSection)
                Visit(beam, (CircularSection)beam.LinearSection); 
            else 
                Visit(beam, beam.LinearSection); 
        }

        private  void Visit(Beam beam, SteelLinearSection section)
        {
            string description = string.Format(Strings.BoQSimpleSteelBeam, section.Steel.Name, section.Profile.Name);
            // Rows are matched on exact description text, so every beam with the same steel name
            // and profile name adds to one row. The lookup scans all existing rows for each
            // element.
            var row = Rows.FirstOrDefault(rr => rr.Description == description);
            if (row == null)
            {
                row = new BillOfQtysRow()
                {
                    Id = Rows.Count + 1,
                    Uom = "kg",
                    Description = description
                };
                Rows.Add(row);
            } 
            // Qty is profile weight times length: Weigth 12.5 and Length 4 give 50 in the kg row.
            // Y is left unset for steel members.
            row.Elements.Add(new BillOfQtysElement()
            {
                Name = beam.Name,
                X = beam.Length,
                Z = section.Profile.Weigth,
                Qty = section.Profile.Weigth * beam.Length
            });
        }

        private  void Visit(Beam beam, LinearSection section)
        {
            string description = string.Format(Strings.BoQSimpleTimberBeam, section.Material.LocalizedName, section.Base, section.Height);
            var row = Rows.FirstOrDefault(rr => rr.Description == description);
            if (row == null)
            {
                row = new BillOfQtysRow()
                {
                    Id = Rows.Count + 1,
                    Uom = Strings.UOMCubeMeter,
                    Description = description
                };
                Rows.Add(row);
            } 
            // Base and Height are in millimetres. Y and Z convert them to metres, and 0.000001
            // turns mm² into m². For example, Length 4, Base 100 and Height 200 give 4 × 20000 ×
            // 0.000001 = 0.08 cubic metres.
            row.Elements.Add(new BillOfQtysElement()
            {
                Name = beam.Name,
                X = beam.Length,
                Y = section.Base * Constants.MmToMeter,
                Z = section.Height * Constants.MmToMeter,
                Qty = beam.Length * section.Base * section.Height * 0.000001,
            }); 
        }

        private void Visit(Beam beam, CircularSection section)
        {
            // The timber-beam text is reused, with the diameter in both size slots.
            string description = string.Format(Strings.BoQSimpleTimberBeam, section.Material.LocalizedName, section.Diameter, section.Diameter);
            var row = Rows.FirstOrDefault(rr => rr.Description == description);
            if (row == null)
            {
                row = new BillOfQtysRow()
                {
                    Id = Rows.Count + 1,
                    Uom = Strings.UOMCubeMeter,
                    Description = description
                };
                Rows.Add(row);
            }
            // Qty is length times the circle area π(D/2)² converted from mm² to m²: Diameter 200
            // and Length 3 give π × 100² × 0.000001 × 3 ≈ 0.094. Y and Z both hold the diameter in
            // metres.
            row.Elements.Add(new BillOfQtysElement()
            {
                Name = beam.Name,
                X = beam.Length,
                Y = section.Diameter*Constants.MmToMeter,
                Z = section.Diameter * Constants.MmToMeter,
                Qty = beam.Length * Math.PI*(section.Diameter/2.0)*(section.Diameter/2.0)*0.000001,
            }); 
        }

       

        public void Visit(Pillar pillar)
        {
            // Uses the same dispatch order as beams, with pillar Height taking the place of beam
            // Length in every quantity.
            if (pillar.LinearSection is SteelLinearSection)
                Visit(pillar, (SteelLinearSection)pillar.LinearSection);
            else if (pillar.LinearSection is CircularSection)
                Visit(pillar, (CircularSection)pillar.LinearSection);
            else
                Visit(pillar, pillar.LinearSection);
        }

        private void Visit(Pillar pillar, SteelLinearSection section)
        {
            string description = string.Format(Strings.BoQSimpleSteelPillar, section.Steel.Name, section.Profile.Name);
            var row = Rows.FirstOrDefault(rr => rr.Description == description);
            if (row == null)
            {
                row = new BillOfQtysRow()
                {
                    Id = Rows.Count + 1,
                    Uom = "kg",
                    Description = description
                };
                Rows.Add(row);
            }
            // Qty = Weigth × Height, for example 30 × 3 = 90.
            row.Elements.Add(new BillOfQtysElement()
            {
                Name = pillar.Name,
                X = pillar.Height,
                Z = section.Profile.Weigth,
                Qty = section.Profile.Weigth * pillar.Height
            }); 
        }

        private void Visit(Pillar pillar, LinearSection section)
        {
            string description = string.Format(Strings.BoQSimpleTimberPillar, section.Material.LocalizedName, section.Base, section.Height);
            var row = Rows.FirstOrDefault(rr => rr.Description == description);
            if (row == null)
            {
                row = new BillOfQtysRow()
                {
                    Id = Rows.Count + 1,
                    Uom = Strings.UOMCubeMeter,
                    Description = description
                };
                Rows.Add(row);
            } 
            // Here pillar.Height is the member length, while section.Height is a cross-section
            // side in millimetres. For example, 3 × 200 × 200 × 0.000001 = 0.12 cubic metres.
            row.Elements.Add(new BillOfQtysElement()
            {
                Name = pillar.Name,
                X = pillar.Height,
                Y = section.Base * Constants.MmToMeter,
                Z = section.Height * Constants.MmToMeter,
                Qty = pillar.Height * section.Base * section.Height * 0.000001,
            }); 
        }

        private void Visit(Pillar pillar, CircularSection section)
        {
            string description = string.Format(Strings.BoQSimpleTimberPillar, section.Material.LocalizedName, section.Diameter, section.Diameter);
            var row = Rows.FirstOrDefault(rr => rr.Description == description);
            if (row == null)
            {
                row = new BillOfQtysRow()
                {
                    Id = Rows.Count + 1,
                    Uom = Strings.UOMCubeMeter,
                    Description = description
                };
                Rows.Add(row);
            } 
            // Uses the same circle-area formula as round beams, with pillar.Height as the length.
            row.Elements.Add(new BillOfQtysElement()
            {
                Name = pillar.Name,
                X = pillar.Height,
                Y = section.Diameter * Constants.MmToMeter,
                Z = section.Diameter * Constants.MmToMeter,
                Qty = pillar.Height * Math.PI * (section.Diameter / 2.0) * (section.Diameter / 2.0) * 0.000001,
            }); 
        }


        public void Visit(Floor floor)
        {
            string description;
            // Laminar and Xlam sections are tested by type. Any other FloorSection is cast to
            // FloorSectionBeams, so a different section type throws InvalidCastException here.
            if (floor.FloorSection is FloorSectionLaminar)
                description = Visit(floor, (FloorSectionLaminar)floor.FloorSection);
            else if (floor.FloorSection is FloorSectionXlam)
                description = Visit(floor, (FloorSectionXlam)floor.FloorSection);
            else
                description = Visit(floor, (FloorSectionBeams)floor.FloorSection);

            // The description is built before the row lookup, so floors with the same section text
            // share one square-metre row.
            var row = Rows.FirstOrDefault(rr => rr.Description == description);
            if (row == null)
            {
                row = new BillOfQtysRow()
                {
                    Id = Rows.Count + 1,
                    Uom = Strings.UOMSquareMeter,
                    Description = description
                };
                Rows.Add(row);
            }
            // The area serves as both the single size value X and the quantity.
            double area = GeometryHelper.GetFloorArea(floor);
            row.Elements.Add(new BillOfQtysElement()
            {
                Name = floor.Name,
                X = area,
                Qty = area,
            }); 
        }

        private string Visit(Floor floor, FloorSectionBeams section)
        {
            return string.Format(Strings.BoQSimpleFloorSectionBeams, section.Material.LocalizedName, section.Base, section.Height, section.Spacing);
        }

        private string Visit(Floor floor, FloorSectionXlam section)
        {
            // Material must be a Wood here, or the cast throws InvalidCastException.
            return string.Format(Strings.BoQSimpleFloorSectionXlam,
                section.Xlam.Producer, section.Xlam.Name, ((Wood)section.Material).LocalizedName, section.Xlam.LayersNumber, section.Xlam.LayersTotalThickness);
        }

        private string Visit(Floor floor, FloorSectionLaminar section)
        {
            return string.Format(Strings.BoQSimpleFloorSectionLaminar, section.Material.LocalizedName, section.Base, section.Height);
        }

        public void Visit(Wall wall)
        {
            string description;
            // Unlike floors, an unrecognised wall section is rejected with ArgumentException,
            // which escapes Run.
            if (wall.WallSection is WallSectionXlam)
                description = Visit(wall, (WallSectionXlam)wall.WallSection);
            else if (wall.WallSection is WallSectionFramework)
                description = Visit(wall, (WallSectionFramework)wall.WallSection);
            else
                throw new ArgumentException();

            var row = Rows.FirstOrDefault(rr => rr.Description == description);
            if (row == null)
            {
                row = new BillOfQtysRow()
                {
                    Id = Rows.Count + 1,
                    Uom = Strings.UOMSquareMeter,
                    Description = description
                };
                Rows.Add(row);
            }
            // Walls, like floors, are measured by area only, taken from GeometryHelper.
            double area = GeometryHelper.GetWallArea(wall); 
            row.Elements.Add(new BillOfQtysElement()
            {
                Name = wall.Name,
                X = area,
                Qty = area,
            }); 
        }

        private string Visit(Wall wall, WallSectionFramework section) 
        {
            string framework = section.Framework.FrameworkMaterial.LocalizedName;
            // One-sided cladding names only Side1. With identical sides, Side2 is not read and
            // Side1's material and depth are written twice into the two-sided format. Otherwise
            // each side supplies its own values.
            if (!section.BothSidesCladding)
                return string.Format(Strings.BoQSimpleWallSectionFrameworkOneSide, framework, section.Side1.CladdingMaterial.LocalizedName, section.Side1.CladdingDepth);
            if (section.BothSidesIdentical)
                return string.Format(Strings.BoQSimpleWallSectionFrameworkTwoSides, framework, section.Side1.CladdingMaterial.LocalizedName, section.Side1.CladdingDepth, section.Side1.CladdingMaterial.LocalizedName, section.Side1.CladdingDepth);
            return string.Format(Strings.BoQSimpleWallSectionFrameworkTwoSides, framework, section.Side1.CladdingMaterial.LocalizedName, section.Side1.CladdingDepth, section.Side2.CladdingMaterial.LocalizedName, section.Side2.CladdingDepth);
        }


        private string Visit(Wall wall, WallSectionXlam section)
        { 
            string desc = string.Format(Strings.BoQSimpleWallSectionXlam,
                section.Xlam.Producer, section.Xlam.Name, ((Wood)section.Material).LocalizedName, section.Xlam.LayersNumber, section.Xlam.LayersTotalThickness);
            // The suffix keeps jointed and unjointed panels of the same Xlam in separate rows.
            if (section.IsJointed)
                desc = desc + " - " + Strings.Jointed;
            return desc;
        }

        /// <summary>
        /// The visits for the project, foundations, load areas and floor linear loads add no rows
        /// and leave Rows unchanged.
        /// </summary>
        public void Visit(Project project)
        {
        }

        public void Visit(Foundation foundation)
        {
            return;
        }

        public void Visit(LoadArea loadArea)
        {
            return;
        }

        public void Visit(FloorLinearLoad actualLinearLoad)
        {
            return;
        }
    }
}
