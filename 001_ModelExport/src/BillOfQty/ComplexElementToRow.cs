/*
 * Builds bill-of-quantities rows from a project model. Each element flagged ShowInBoq is visited,
 * and its section, cladding, framing and connection hardware become quantity lines grouped under
 * category rows. Beams, pillars and floors derive length, volume or area from section sizes in
 * millimetres and element lengths in metres. Walls add panel or cladding area, framing volume and
 * connector counts, and primary walls also add traction and shear hardware. Most additions go
 * through AddRow, which finds or creates a category row and merges quantities by element name; the
 * beam and pillar helpers search Rows by description themselves and always append a new element.
 * Everything accumulates in the shared Rows list, which Run sorts by RowType and numbers from 1
 * once visiting ends.
 */
using System.Collections.Generic;
using System.Linq;
using CalvaRex.Common;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using CalvaRex.Drawer.Model.Data;

namespace ModelExport.BillOfQty
{
    /// <summary>
    /// Receives model elements through IModelVisitor; the public Visit overloads pick a private
    /// overload by the runtime type of the element's section or connection.
    /// </summary>
    internal class ComplexElementToRow : IModelVisitor
    {
        /// <summary>
        /// Category rows gathered across every visit. Run replaces this list with a sorted copy but
        /// does not clear it, so a second Run on the same instance keeps the earlier rows and
        /// renumbers them together with the new ones.
        /// </summary>
        public List<BillOfQtysRow> Rows = new List<BillOfQtysRow>();

        public IEnumerable<BillOfQtysRow> Run(Project modelProject)
        {
            // Elements with ShowInBoq false are skipped entirely, and so are the connections of
            // walls that are skipped.
            foreach (var element in modelProject.Elements.Where(e => e.ShowInBoq)) element.Accept(this);
            // OrderBy is a stable sort, so rows with the same RowType keep the order in which the
            // visits first created them.
            Rows = Rows.OrderBy(r => r.RowType).ToList();
            // Ids are assigned after sorting, so they run from 1 to Count in final order; with no
            // visible elements the list is empty and no Id is set.
            for (int i = 0; i < Rows.Count; i++) Rows[i].Id = i + 1;
            return Rows;
        }

        /// <summary>
        /// The steel and circular tests come first because any other section falls through to the
        /// general LinearSection overload, which bills a solid rectangle of base times height.
        /// </summary>
        public void Visit(Beam beam)
        {
            if (beam.LinearSection is SteelLinearSection)
                Visit(beam, (SteelLinearSection)beam.LinearSection);
            else if (beam.LinearSection is CircularSection)
                Visit(beam, (CircularSection)beam.LinearSection);
            else
                Visit(beam, beam.LinearSection);
        }

        /// <summary>
        /// Steel beams are billed by weight in kg: Profile.Weigth times beam length, so Weigth 20
        /// on a 4 m beam gives Qty 80.
        /// </summary>
        private void Visit(Beam beam, SteelLinearSection section)
        {
            var description = string.Format(Strings.BoQSimpleSteelBeam, section.Steel.Name, section.Profile.Name);
            // Rows are matched by formatted description alone, so beams with the same steel grade
            // and profile name share one row; unlike AddRow, RowType is not part of the match.
            var category = Rows.FirstOrDefault(rr => rr.Description == description);
            if(category == null)
            {
                category = new BillOfQtysRow() { Uom = "kg", Description = description, RowType = RowType.Beam };
                Rows.Add(category);
            }
            // Each beam appends its own element even when the row already holds one with the same
            // Name, because this path skips AddRow's merge by name. Y is left unset.
            category.Elements.Add(new BillOfQtysElement() { Name = beam.Name, X = beam.Length, Z = section.Profile.Weigth, Qty = section.Profile.Weigth * beam.Length });
        }

        private void Visit(Beam beam, CircularSection section)
        {
            // The diameter is passed twice into the timber-beam format that otherwise takes base
            // and height, so a round section is described as D by D.
            var description = string.Format(Strings.BoQSimpleTimberBeam, section.Material.LocalizedName, section.Diameter, section.Diameter);
            var category = Rows.FirstOrDefault(rr => rr.Description == description);
            if(category == null)
            {
                category = new BillOfQtysRow { Uom = Strings.UOMCubeMeter, Description = description, RowType = RowType.Beam };
                Rows.Add(category);
            }
            // Circle area in mm² times 1e-6 gives m², times length in m gives m³. For D = 200 mm
            // and 3 m: π × 100 × 100 = 31416 mm², so Qty is about 0.0942 m³.
            category.Elements.Add(new BillOfQtysElement() { Name = beam.Name, X = beam.Length, Y = section.Diameter * Constants.MmToMeter, Z = section.Diameter * Constants.MmToMeter, Qty = beam.Length * System.Math.PI * (section.Diameter / 2d) * (section.Diameter / 2d) * 0.000001 });
        }

        /// <summary>
        /// Handles every section that is neither steel nor circular, billed as a solid rectangle.
        /// </summary>
        private void Visit(Beam beam, LinearSection section)
        {
            var description = string.Format(Strings.BoQSimpleTimberBeam, section.Material.LocalizedName, section.Base, section.Height);
            var category = Rows.FirstOrDefault(rr => rr.Description == description);
            if(category == null)
            {
                category = new BillOfQtysRow { Uom = Strings.UOMCubeMeter, Description = description, RowType = RowType.Beam };
                Rows.Add(category);
            }
            // Base and Height are in mm, so their product times 1e-6 is in m². A 4 m beam of 120 ×
            // 240 mm gives 4 × 28800 × 1e-6 = 0.1152 m³. Y and Z hold the section sides in metres.
            category.Elements.Add(new BillOfQtysElement() { Name = beam.Name, X = beam.Length, Y = section.Base * Constants.MmToMeter, Z = section.Height * Constants.MmToMeter, Qty = beam.Length * section.Base * section.Height * 0.000001 });
        }

        /// <summary>
        /// Same dispatch as for beams, with the pillar's Height standing in for the beam length in
        /// every quantity.
        /// </summary>
        public void Visit(Pillar pillar) 
        {
            if (pillar.LinearSection is SteelLinearSection)
                Visit(pillar, (SteelLinearSection)pillar.LinearSection);
            else if (pillar.LinearSection is CircularSection)
                Visit(pillar, (CircularSection)pillar.LinearSection);
            else
                Visit(pillar, pillar.LinearSection);
        }

        /// <summary>
        /// Weight is Profile.Weigth times pillar height. Steel pillar rows are filed as
        /// RowType.Beam, so they sort among the beams.
        /// </summary>
        private void Visit(Pillar pillar, SteelLinearSection section)
        {
            var description = string.Format(Strings.BoQSimpleSteelPillar, section.Steel.Name, section.Profile.Name);
            var category = Rows.FirstOrDefault(rr => rr.Description == description);
            if(category == null)
            {
                // Matched by description only, as for beams; each pillar appends its own element
                // without merging by name.
                category = new BillOfQtysRow() { Uom = "kg", Description = description, RowType = RowType.Beam };
                Rows.Add(category);
            }
            category.Elements.Add(new BillOfQtysElement() { Name = pillar.Name, X = pillar.Height, Z = section.Profile.Weigth, Qty = section.Profile.Weigth * pillar.Height });
        }

        /// <summary>
        /// Rectangular timber pillars use the same mm² to m² conversion as beams. A 3 m pillar of
        /// 200 × 200 mm gives 3 × 40000 × 1e-6 = 0.12 m³.
        /// </summary>
        private void Visit(Pillar pillar, LinearSection section)
        {
            var description = string.Format(Strings.BoQSimpleTimberPillar, section.Material.LocalizedName, section.Base, section.Height);
            var category = Rows.FirstOrDefault(rr => rr.Description == description);
            if(category == null)
            {
                category = new BillOfQtysRow() { Uom = Strings.UOMCubeMeter, Description = description, RowType = RowType.Beam };
                Rows.Add(category);
            }
            category.Elements.Add(new BillOfQtysElement() { Name = pillar.Name, X = pillar.Height, Y = section.Base * Constants.MmToMeter, Z = section.Height * Constants.MmToMeter, Qty = pillar.Height * section.Base * section.Height * 0.000001 });
        }

        /// <summary>
        /// Round pillars mirror the circular beam case. Every pillar row, steel or timber, carries
        /// RowType.Beam.
        /// </summary>
        private void Visit(Pillar pillar, CircularSection section)
        {
            var description = string.Format(Strings.BoQSimpleTimberPillar, section.Material.LocalizedName, section.Diameter, section.Diameter);
            var category = Rows.FirstOrDefault(rr => rr.Description == description);
            if(category == null)
            {
                category = new BillOfQtysRow() { Uom = Strings.UOMCubeMeter, Description = description, RowType = RowType.Beam };
                Rows.Add(category);
            }
            category.Elements.Add(new BillOfQtysElement() { Name = pillar.Name, X = pillar.Height, Y = section.Diameter * Constants.MmToMeter, Z = section.Diameter * Constants.MmToMeter, Qty = pillar.Height * System.Math.PI * (section.Diameter / 2d) * (section.Diameter / 2d) * 0.000001 });
        }

        /// <summary>
        /// Tests laminar and then Xlam; anything else is cast to FloorSectionBeams, so an
        /// unrecognised floor section type makes that cast throw InvalidCastException.
        /// </summary>
        public void Visit(Floor floor)
        {
            if (floor.FloorSection is FloorSectionLaminar)
                Visit(floor, (FloorSectionLaminar)floor.FloorSection);
            else if (floor.FloorSection is FloorSectionXlam)
                Visit(floor, (FloorSectionXlam)floor.FloorSection);
            else
                Visit(floor, (FloorSectionBeams)floor.FloorSection);
        }

        private void Visit(Floor floor, FloorSectionBeams section)
        {
            // Sums the lengths of the individual floor beams GeometryHelper lays out for the
            // floor, passing the section Width converted from mm to m.
            var totalLength = GeometryHelper.EnumerateFloorBeams(floor, section.Width * Constants.MmToMeter).Sum(s => s.Length);
            // Total beam length in m times Base × Height in mm², scaled by 1e-6, gives m³.
            var volume = totalLength * section.Base * section.Height * 0.000001;
            // Spacing is part of the description, so floors with the same beam section but
            // different spacing land in separate rows.
            var description = string.Format(Strings.BoQSimpleFloorSectionBeams, section.Material.LocalizedName, section.Base, section.Height, section.Spacing);
            AddRow(new BillOfQtysRow() { Uom = Strings.UOMCubeMeter, Description = description, RowType = RowType.Floor }, new BillOfQtysElement() { Name = floor.Name, X = totalLength, Y = section.Base * Constants.MmToMeter, Z = section.Height * Constants.MmToMeter, Qty = volume }, r => r.Description == description);
        }

        private void Visit(Floor floor, FloorSectionXlam section)
        {
            // Xlam floors are billed by area in m², with the floor area in both X and Qty.
            var area = GeometryHelper.GetFloorArea(floor);
            // Producer, panel name, material, layer count and total thickness all enter the
            // description, which is the only key AddRow matches on besides RowType.
            var description = string.Format(Strings.BoQSimpleFloorSectionXlam, section.Xlam.Producer, section.Xlam.Name, section.Material.LocalizedName, section.Xlam.LayersNumber, section.Xlam.LayersTotalThickness);
            AddRow(new BillOfQtysRow() { Producer = section.Xlam.Producer, Uom = Strings.UOMSquareMeter, Description = description, RowType = RowType.Floor}, new BillOfQtysElement() { Name = floor.Name, X = area, Qty = area }, r => r.Description == description);
        }

        private void Visit(Floor floor, FloorSectionLaminar section)
        {
            // Laminar floors reuse the floor-beam layout, with the section Width in metres as the
            // strip width.
            var totalLength = GeometryHelper.EnumerateFloorBeams(floor, section.Width * Constants.MmToMeter).Sum(s => s.Length);
            // Volume uses Width and Height, each converted from mm to m, times the summed length;
            // the description is built from Base and Height.
            var volume = totalLength * section.Width * Constants.MmToMeter * section.Height * Constants.MmToMeter;
            var description = string.Format(Strings.BoQSimpleFloorSectionLaminar, section.Material.LocalizedName, section.Base, section.Height);
            AddRow(new BillOfQtysRow() { Uom = Strings.UOMCubeMeter, Description = description, RowType = RowType.Floor }, new BillOfQtysElement() { Name = floor.Name, X = totalLength, Y = section.Width * Constants.MmToMeter, Z = section.Height * Constants.MmToMeter, Qty = volume }, r => r.Description == description);
        }

        public void Visit(Wall wall)
        {
            // Only Xlam and framework sections are handled. Any other wall section throws
            // ArgumentException before any connection hardware is added.
            if (wall.WallSection is WallSectionXlam)
                Visit(wall, (WallSectionXlam)wall.WallSection);
            else if (wall.WallSection is WallSectionFramework)
                Visit(wall, (WallSectionFramework)wall.WallSection);
            else
                throw new System.ArgumentException();
            
            // Section quantities are added for every wall, but traction and shear hardware only
            // for walls marked PrimaryElement.
            if (wall.PrimaryElement)
            {
                Visit(wall.TractionConnection, wall);
                Visit(wall.ShearConnection, wall);
            }
        }

        /// <summary>
        /// Adds hold-downs or straps with their nails, washers, chemical anchors and bolts for the
        /// wall's traction anchor type; anchor types without a case add nothing. Rows are keyed by
        /// product code and RowType, so the same code on several walls builds one row with one
        /// element per wall name.
        /// </summary>
        private void Visit(TractionConnection connection, Wall element)
        {
            switch (connection.TractionAnchorType)
            {
                case TractionAnchorType.CarroPro_TiebackConnector_TCN14:
                    // Hold-down count is twice GetTractionAnchorsNumber, and nails scale that by
                    // NailCount. With 3 anchors and NailCount 12 this gives 6 hold-downs and 72
                    // nails.
                    AddRow(new BillOfQtysRow { Description = connection.HoldDownInConnection.HoldDown.LocalizedName, Code = connection.HoldDownInConnection.HoldDown.Code, Producer = connection.HoldDownInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.Anchors }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.HoldDownInConnection.HoldDown.Code);
                    AddRow(new BillOfQtysRow { Description = connection.HoldDownInConnection.HoldDown.LocalizedNail, Code = connection.HoldDownInConnection.HoldDown.ConnectorCode, Producer = connection.HoldDownInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.Connectors }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) * connection.HoldDownInConnection.HoldDown.NailCount }, r => r.Code == connection.HoldDownInConnection.HoldDown.ConnectorCode);
                    // The washer row is added only when Washer is not the literal "NO"; AddRow
                    // separately drops any row whose description is "NO" or blank.
                    if (connection.HoldDownInConnection.HoldDown.Washer != "NO")
                        AddRow(new BillOfQtysRow { Description = Strings.Washer + " - " + connection.HoldDownInConnection.HoldDown.Washer, Code = connection.HoldDownInConnection.HoldDown.WasherCode, Producer = connection.HoldDownInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.OtherHardware }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.HoldDownInConnection.HoldDown.WasherCode);
                    // Chemical anchors and anchors both use NailCountHorizontal × 2 × anchor
                    // number, under different codes and RowTypes, Chemicals and OtherHardware.
                    AddRow(new BillOfQtysRow { Description = connection.HoldDownInConnection.HoldDown.LocalizedChemicalAnchor, Code = connection.HoldDownInConnection.HoldDown.ChemicalCode, Producer = connection.HoldDownInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.Chemicals }, new BillOfQtysElement { Name = element.Name, Qty = connection.HoldDownInConnection.HoldDown.NailCountHorizontal * 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.HoldDownInConnection.HoldDown.ChemicalCode);
                    AddRow(new BillOfQtysRow { Description = connection.HoldDownInConnection.HoldDown.LocalizedAnchor, Code = connection.HoldDownInConnection.HoldDown.AnchorCode, Producer = connection.HoldDownInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.OtherHardware }, new BillOfQtysElement { Name = element.Name, Qty = connection.HoldDownInConnection.HoldDown.NailCountHorizontal * 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.HoldDownInConnection.HoldDown.AnchorCode);
                    break;
                // The two plate connector types share this branch and read
                // TractionPlateInConnection instead of HoldDownInConnection; they add no washer
                // row.
                case TractionAnchorType.CarroPro_PlateConnector_TYC8V3:
                case TractionAnchorType.CarroPro_PlateConnectorRS_TYC8V3RS:
                    AddRow(new BillOfQtysRow { Description = connection.TractionPlateInConnection.HoldDown.LocalizedName, Code = connection.TractionPlateInConnection.HoldDown.Code, Producer = connection.TractionPlateInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.Anchors }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.TractionPlateInConnection.HoldDown.Code);
                    AddRow(new BillOfQtysRow { Description = connection.TractionPlateInConnection.HoldDown.LocalizedNail, Code = connection.TractionPlateInConnection.HoldDown.ConnectorCode, Producer = connection.TractionPlateInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.Connectors }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) * connection.TractionPlateInConnection.HoldDown.NailCount }, r => r.Code == connection.TractionPlateInConnection.HoldDown.ConnectorCode);
                    AddRow(new BillOfQtysRow { Description = connection.TractionPlateInConnection.HoldDown.LocalizedChemicalAnchor, Code = connection.TractionPlateInConnection.HoldDown.ChemicalCode, Producer = connection.TractionPlateInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.Chemicals }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) * connection.TractionPlateInConnection.HoldDown.NailCountHorizontal }, r => r.Code == connection.TractionPlateInConnection.HoldDown.ChemicalCode);
                    AddRow(new BillOfQtysRow { Description = connection.TractionPlateInConnection.HoldDown.LocalizedAnchor, Code = connection.TractionPlateInConnection.HoldDown.AnchorCode, Producer = connection.TractionPlateInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.OtherHardware }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) * connection.TractionPlateInConnection.HoldDown.NailCountHorizontal }, r => r.Code == connection.TractionPlateInConnection.HoldDown.AnchorCode);
                    break;
                case TractionAnchorType.TimberFrame_RolledStrap:
                    // Rolled strap ties are counted at twice the anchor number.
                    AddRow(new BillOfQtysRow { Description = connection.RolledStrapTieInConnection.RolledStrapTie.LocalizedName, Code = connection.RolledStrapTieInConnection.RolledStrapTie.Code, Producer = connection.RolledStrapTieInConnection.RolledStrapTie.Producer, Uom = Strings.UomPieces, RowType = RowType.Anchors }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.RolledStrapTieInConnection.RolledStrapTie.Code);
                    // Nails are 4 × anchors × ConnectorPerRow × ConnectorRowsCount; 2 anchors with
                    // 5 per row and 3 rows give 120.
                    AddRow(new BillOfQtysRow { Description = connection.RolledStrapTieInConnection.Nail.LocalizedName, Code = connection.RolledStrapTieInConnection.Nail.Code, Producer = connection.RolledStrapTieInConnection.Nail.Producer, Uom = Strings.UomPieces, RowType = RowType.Connectors }, new BillOfQtysElement { Name = element.Name, Qty = 4 * ConnectionHelper.GetTractionAnchorsNumber(connection) * connection.RolledStrapTieInConnection.ConnectorPerRow * connection.RolledStrapTieInConnection.ConnectorRowsCount }, r => r.Code == connection.RolledStrapTieInConnection.Nail.Code);
                    break;
                case TractionAnchorType.SimpsonStrong_Tie_HTT22:
                    // HTT22 uses a factor of 4 for hold-downs, nails and washers, while its bolt
                    // row uses 2.
                    AddRow(new BillOfQtysRow { Description = connection.HoldDownInConnection.HoldDown.LocalizedName, Code = connection.HoldDownInConnection.HoldDown.Code, Producer = connection.HoldDownInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.Anchors }, new BillOfQtysElement { Name = element.Name, Qty = 4 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.HoldDownInConnection.HoldDown.Code);
                    AddRow(new BillOfQtysRow { Description = connection.HoldDownInConnection.HoldDown.LocalizedNail, Code = connection.HoldDownInConnection.HoldDown.ConnectorCode, Producer = connection.HoldDownInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.Connectors }, new BillOfQtysElement { Name = element.Name, Qty = 4 * ConnectionHelper.GetTractionAnchorsNumber(connection) * connection.HoldDownInConnection.HoldDown.NailCount }, r => r.Code == connection.HoldDownInConnection.HoldDown.ConnectorCode);
                    if (connection.HoldDownInConnection.HoldDown.Washer != "NO")
                        AddRow(new BillOfQtysRow { Description = Strings.Washer + " - " + connection.HoldDownInConnection.HoldDown.Washer, Code = connection.HoldDownInConnection.HoldDown.WasherCode, Producer = connection.HoldDownInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.OtherHardware }, new BillOfQtysElement { Name = element.Name, Qty = 4 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.HoldDownInConnection.HoldDown.WasherCode);
                    // Bolts are filed under BoltCode as OtherHardware, at twice the anchor number.
                    AddRow(new BillOfQtysRow { Description = connection.HoldDownInConnection.HoldDown.LocalizedBolt, Code = connection.HoldDownInConnection.HoldDown.BoltCode, Producer = connection.HoldDownInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.OtherHardware }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.HoldDownInConnection.HoldDown.BoltCode);
                    break;
                case TractionAnchorType.TractionConnectorWithGap_RTCS75:
                    // Hold-downs with gap follow the same counts as the first hold-down case, read
                    // from HoldDownWithGapInConnection.
                    AddRow(new BillOfQtysRow { Description = connection.HoldDownWithGapInConnection.HoldDown.LocalizedName, Code = connection.HoldDownWithGapInConnection.HoldDown.Code, Producer = connection.HoldDownWithGapInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.Anchors }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.HoldDownWithGapInConnection.HoldDown.Code);
                    AddRow(new BillOfQtysRow { Description = connection.HoldDownWithGapInConnection.HoldDown.LocalizedNail, Code = connection.HoldDownWithGapInConnection.HoldDown.ConnectorCode, Producer = connection.HoldDownWithGapInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.Connectors }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) * connection.HoldDownWithGapInConnection.HoldDown.NailCount }, r => r.Code == connection.HoldDownWithGapInConnection.HoldDown.ConnectorCode);
                    if (connection.HoldDownWithGapInConnection.HoldDown.Washer != "NO")
                        AddRow(new BillOfQtysRow { Description = Strings.Washer + " - " + connection.HoldDownWithGapInConnection.HoldDown.Washer, Code = connection.HoldDownWithGapInConnection.HoldDown.WasherCode, Producer = connection.HoldDownWithGapInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.OtherHardware }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.HoldDownWithGapInConnection.HoldDown.WasherCode);
                    AddRow(new BillOfQtysRow { Description = connection.HoldDownWithGapInConnection.HoldDown.LocalizedChemicalAnchor, Code = connection.HoldDownWithGapInConnection.HoldDown.ChemicalCode, Producer = connection.HoldDownWithGapInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.Chemicals }, new BillOfQtysElement { Name = element.Name, Qty = connection.HoldDownWithGapInConnection.HoldDown.NailCountHorizontal * 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.HoldDownWithGapInConnection.HoldDown.ChemicalCode);
                    AddRow(new BillOfQtysRow { Description = connection.HoldDownWithGapInConnection.HoldDown.LocalizedAnchor, Code = connection.HoldDownWithGapInConnection.HoldDown.AnchorCode, Producer = connection.HoldDownWithGapInConnection.HoldDown.Producer, Uom = Strings.UomPieces, RowType = RowType.OtherHardware }, new BillOfQtysElement { Name = element.Name, Qty = connection.HoldDownWithGapInConnection.HoldDown.NailCountHorizontal * 2 * ConnectionHelper.GetTractionAnchorsNumber(connection) }, r => r.Code == connection.HoldDownWithGapInConnection.HoldDown.AnchorCode);
                    break;
            }
        }

        /// <summary>
        /// Adds the wall's shear hardware. Counts derive from
        /// ConnectorProperties.GetShearConnectorNumber for the wall, except in the Airtech case,
        /// which scales with wall length; shear types without a case add nothing.
        /// </summary>
        private void Visit(ShearConnection connection, Wall element)
        {
            switch (connection.ShearAnchorType)
            {
                // Three angle-bracket types share one branch, all reading
                // AngleBracketInConnection.
                case ShearAnchorType.CarroPro_PerforatedAngleBracket_TCN2AV2:
                case ShearAnchorType.CompactConnectors_AngleBracket_AC8:
                case ShearAnchorType.TimberFrame_AngleBracket:
                    // Bracket count equals the shear connector number, and vertical nails multiply
                    // it by NailCountVertical.
                    AddRow(new BillOfQtysRow { Description = connection.AngleBracketInConnection.AngleBracket.LocalizedName, Code = connection.AngleBracketInConnection.AngleBracket.Code, Producer = connection.AngleBracketInConnection.AngleBracket.Producer, Uom = Strings.UomPieces, RowType = RowType.Anchors }, new BillOfQtysElement { Name = element.Name, Qty = ConnectorProperties.GetShearConnectorNumber(element) }, r => r.Code == connection.AngleBracketInConnection.AngleBracket.Code);
                    AddRow(new BillOfQtysRow { Description = connection.AngleBracketInConnection.AngleBracket.LocalizedNailVertical, Code = connection.AngleBracketInConnection.AngleBracket.ConnectorCode, Producer = connection.AngleBracketInConnection.AngleBracket.Producer, Uom = Strings.UomPieces, RowType = RowType.Connectors }, new BillOfQtysElement { Name = element.Name, Qty = ConnectorProperties.GetShearConnectorNumber(element) * connection.AngleBracketInConnection.AngleBracket.NailCountVertical }, r => r.Code == connection.AngleBracketInConnection.AngleBracket.ConnectorCode);
                    // A second vertical nail type is added only when ConnectorCode2 is non-blank,
                    // and then NailCountVertical2 must have a value, since .Value on an empty
                    // nullable throws InvalidOperationException.
                    if (!string.IsNullOrWhiteSpace(connection.AngleBracketInConnection.AngleBracket.ConnectorCode2))
                        AddRow(new BillOfQtysRow { Description = connection.AngleBracketInConnection.AngleBracket.LocalizedNailVertical2, Code = connection.AngleBracketInConnection.AngleBracket.ConnectorCode2, Producer = connection.AngleBracketInConnection.AngleBracket.Producer, Uom = Strings.UomPieces, RowType = RowType.Connectors }, new BillOfQtysElement { Name = element.Name, Qty = ConnectorProperties.GetShearConnectorNumber(element) * connection.AngleBracketInConnection.AngleBracket.NailCountVertical2.Value }, r => r.Code == connection.AngleBracketInConnection.AngleBracket.ConnectorCode2);
                    // Horizontal fasteners are filed under AnchorCode as OtherHardware; the
                    // chemical row uses the same NailCountHorizontal count under ChemicalCode.
                    AddRow(new BillOfQtysRow { Description = connection.AngleBracketInConnection.AngleBracket.LocalizedNailHorizontal, Code = connection.AngleBracketInConnection.AngleBracket.AnchorCode, Producer = connection.AngleBracketInConnection.AngleBracket.Producer, Uom = Strings.UomPieces, RowType = RowType.OtherHardware }, new BillOfQtysElement { Name = element.Name, Qty = ConnectorProperties.GetShearConnectorNumber(element) * connection.AngleBracketInConnection.AngleBracket.NailCountHorizontal }, r => r.Code == connection.AngleBracketInConnection.AngleBracket.AnchorCode);
                    AddRow(new BillOfQtysRow { Description = connection.AngleBracketInConnection.AngleBracket.LocalizedChemicalAnchor, Code = connection.AngleBracketInConnection.AngleBracket.ChemicalCode, Producer = connection.AngleBracketInConnection.AngleBracket.Producer, Uom = Strings.UomPieces, RowType = RowType.Chemicals }, new BillOfQtysElement { Name = element.Name, Qty = ConnectorProperties.GetShearConnectorNumber(element) * connection.AngleBracketInConnection.AngleBracket.NailCountHorizontal }, r => r.Code == connection.AngleBracketInConnection.AngleBracket.ChemicalCode);
                    // Of the three bracket types, only TCN2AV2 can add a washer row, one per
                    // bracket.
                    if (connection.ShearAnchorType == ShearAnchorType.CarroPro_PerforatedAngleBracket_TCN2AV2 && connection.AngleBracketInConnection.AngleBracket.Washer != "NO")
                        AddRow(new BillOfQtysRow { Description = Strings.Washer + " - " + connection.AngleBracketInConnection.AngleBracket.Washer, Code = connection.AngleBracketInConnection.AngleBracket.WasherCode, Producer = connection.AngleBracketInConnection.AngleBracket.Producer, Uom = Strings.UomPieces, RowType = RowType.OtherHardware }, new BillOfQtysElement { Name = element.Name, Qty = ConnectorProperties.GetShearConnectorNumber(element) }, r => r.Code == connection.AngleBracketInConnection.AngleBracket.WasherCode);
                    break;
                // The 3D profile adds no horizontal-anchor or chemical rows.
                case ShearAnchorType.Rothoblaas_3DProfile_R3D2V2:
                    AddRow(new BillOfQtysRow { Description = connection.AngleBracketInConnection.AngleBracket.LocalizedName, Code = connection.AngleBracketInConnection.AngleBracket.Code, Producer = connection.AngleBracketInConnection.AngleBracket.Producer, Uom = Strings.UomPieces, RowType = RowType.Anchors }, new BillOfQtysElement { Name = element.Name, Qty = ConnectorProperties.GetShearConnectorNumber(element) }, r => r.Code == connection.AngleBracketInConnection.AngleBracket.Code);
                    // Vertical and horizontal nail counts are summed into one connector row under
                    // ConnectorCode.
                    AddRow(new BillOfQtysRow { Description = connection.AngleBracketInConnection.AngleBracket.LocalizedNailVertical, Code = connection.AngleBracketInConnection.AngleBracket.ConnectorCode, Producer = connection.AngleBracketInConnection.AngleBracket.Producer, Uom = Strings.UomPieces, RowType = RowType.Connectors }, new BillOfQtysElement { Name = element.Name, Qty = ConnectorProperties.GetShearConnectorNumber(element) * (connection.AngleBracketInConnection.AngleBracket.NailCountVertical + connection.AngleBracketInConnection.AngleBracket.NailCountHorizontal) }, r => r.Code == connection.AngleBracketInConnection.AngleBracket.ConnectorCode);
                    // The second nail row needs both NailCountVertical2 and NailCountHorizontal2
                    // to hold values whenever ConnectorCode2 is non-blank.
                    if (!string.IsNullOrWhiteSpace(connection.AngleBracketInConnection.AngleBracket.ConnectorCode2))
                        AddRow(new BillOfQtysRow { Description = connection.AngleBracketInConnection.AngleBracket.LocalizedNailVertical2, Code = connection.AngleBracketInConnection.AngleBracket.ConnectorCode2, Producer = connection.AngleBracketInConnection.AngleBracket.Producer, Uom = Strings.UomPieces, RowType = RowType.Connectors }, new BillOfQtysElement { Name = element.Name, Qty = ConnectorProperties.GetShearConnectorNumber(element) * (connection.AngleBracketInConnection.AngleBracket.NailCountVertical2.Value + connection.AngleBracketInConnection.AngleBracket.NailCountHorizontal2.Value) }, r => r.Code == connection.AngleBracketInConnection.AngleBracket.ConnectorCode2);
                    // An acoustic profile row, one per bracket, is added unless AcousticProfile is
                    // the literal "NO".
                    if (connection.AngleBracketInConnection.AngleBracket.AcousticProfile != "NO")
                        AddRow(new BillOfQtysRow { Description = Strings.AcousticProfile + " - " + connection.AngleBracketInConnection.AngleBracket.AcousticProfile, Code = connection.AngleBracketInConnection.AngleBracket.AcousticProfileCode, Producer = connection.AngleBracketInConnection.AngleBracket.Producer, Uom = Strings.UomPieces, RowType = RowType.OtherHardware }, new BillOfQtysElement { Name = element.Name, Qty = ConnectorProperties.GetShearConnectorNumber(element) }, r => r.Code == connection.AngleBracketInConnection.AngleBracket.AcousticProfileCode);
                    break;
                case ShearAnchorType.TimberFrame_RolledStrap:
                    // Shear straps are one per shear connector.
                    AddRow(new BillOfQtysRow { Description = connection.ShearRolledStrapTieInConnection.RolledStrapTie.LocalizedName, Code = connection.ShearRolledStrapTieInConnection.RolledStrapTie.Code, Producer = connection.ShearRolledStrapTieInConnection.RolledStrapTie.Producer, Uom = Strings.UomPieces, RowType = RowType.Anchors }, new BillOfQtysElement { Name = element.Name, Qty = ConnectorProperties.GetShearConnectorNumber(element) }, r => r.Code == connection.ShearRolledStrapTieInConnection.RolledStrapTie.Code);
                    // Nails are 2 × connectors × per row × rows, half the factor used for traction
                    // straps.
                    AddRow(new BillOfQtysRow { Description = connection.ShearRolledStrapTieInConnection.Nail.LocalizedName, Code = connection.ShearRolledStrapTieInConnection.Nail.Code, Producer = connection.ShearRolledStrapTieInConnection.Nail.Producer, Uom = Strings.UomPieces, RowType = RowType.Connectors }, new BillOfQtysElement { Name = element.Name, Qty = 2 * ConnectorProperties.GetShearConnectorNumber(element) * connection.ShearRolledStrapTieInConnection.ConnectorPerRow * connection.ShearRolledStrapTieInConnection.ConnectorRowsCount }, r => r.Code == connection.ShearRolledStrapTieInConnection.Nail.Code);
                    break;
                case ShearAnchorType.Timberfix_Airtech_TX100:
                    // Airtech is billed in metres, with Qty equal to the wall Length.
                    AddRow(new BillOfQtysRow { Description = connection.AirtechInConnection.Airtech.LocalizedName, Code = connection.AirtechInConnection.Airtech.Code, Producer = connection.AirtechInConnection.Airtech.Producer, Uom = Strings.UOMMeter, RowType = RowType.Anchors }, new BillOfQtysElement { Name = element.Name, Qty = element.Length }, r => r.Code == connection.AirtechInConnection.Airtech.Code);
                    // Nails multiply wall length directly by ConnectorPerRow and
                    // ConnectorRowsCount and round up: 5.3 m with 4 per row and 2 rows gives
                    // ceil(42.4) = 43.
                    AddRow(new BillOfQtysRow { Description = connection.AirtechInConnection.Nail.LocalizedName, Code = connection.AirtechInConnection.Nail.Code, Producer = connection.AirtechInConnection.Nail.Producer, Uom = Strings.UomPieces, RowType = RowType.Connectors }, new BillOfQtysElement { Name = element.Name, Qty = System.Math.Ceiling(element.Length * connection.AirtechInConnection.ConnectorPerRow * connection.AirtechInConnection.ConnectorRowsCount) }, r => r.Code == connection.AirtechInConnection.Nail.Code);
                    // The wall length is in m and AnchorSpacing is in mm. For example, 5 m at 400
                    // gives ceil(12.5) = 13 chemical anchors. The anchor row below gets the same
                    // count, filed as OtherHardware like the other connections' anchors.
                    AddRow(new BillOfQtysRow { Description = connection.AirtechInConnection.Airtech.LocalizedChemicalAnchor, Code = connection.AirtechInConnection.Airtech.ChemicalCode, Producer = connection.AirtechInConnection.Airtech.Producer, Uom = Strings.UomPieces, RowType = RowType.Chemicals }, new BillOfQtysElement { Name = element.Name, Qty = System.Math.Ceiling(1000d * element.Length / connection.AirtechInConnection.AnchorSpacing) }, r => r.Code == connection.AirtechInConnection.Airtech.ChemicalCode);
                    AddRow(new BillOfQtysRow { Description = connection.AirtechInConnection.Airtech.LocalizedAnchor, Code = connection.AirtechInConnection.Airtech.AnchorCode, Producer = connection.AirtechInConnection.Airtech.Producer, Uom = Strings.UomPieces, RowType = RowType.OtherHardware }, new BillOfQtysElement { Name = element.Name, Qty = System.Math.Ceiling(1000d * element.Length / connection.AirtechInConnection.AnchorSpacing) }, r => r.Code == connection.AirtechInConnection.Airtech.AnchorCode);
                    break;
            }
        }


        /// <summary>
        /// Shared merge step for every wall, floor and hardware quantity. findExisting supplies the
        /// key the caller groups by, usually code or description.
        /// </summary>
        private void AddRow(BillOfQtysRow categoryRow, BillOfQtysElement detailRow, System.Func<BillOfQtysRow, bool> findExisting)
        {
            // Entries whose description is the literal "NO" or blank add nothing, which is how
            // absent optional hardware is dropped.
            if (categoryRow.Description == "NO" || string.IsNullOrWhiteSpace(categoryRow.Description))
                return;
            // A match needs both the caller's predicate and the same RowType, so one code used
            // under two RowTypes stays in two separate rows.
            var category = Rows.FirstOrDefault(rr => findExisting(rr) && rr.RowType == categoryRow.RowType);
            if (category == null)
            {
                // With no match, the caller's row object itself becomes the category. With a
                // match, the new row is discarded and the existing row keeps its Producer and Uom.
                Rows.Add(categoryRow);
                category = categoryRow;
            }
            // Elements merge by Name, and only Qty is summed while other fields keep the first
            // element's values. Two Xlam walls both named W1 with 10 m² each give one element with
            // Qty 20 and X 10.
            var element = category.Elements.FirstOrDefault(e => e.Name == detailRow.Name);
            if (element == null)
                category.Elements.Add(detailRow);
            else
                element.Qty += detailRow.Qty;
        }

        private void Visit(Wall wall, WallSectionFramework section)
        {
            var area = GeometryHelper.GetWallArea(wall);
            // Count of internal stud positions along the wall; it is reused for the second side
            // and for the framing volume.
            var pillarPositions = WallVerificationHelper.EnumerateInternalPillarPositions(wall).Count();
            // Panels across the wall, rounded up: Length in m is converted to mm and divided by
            // CladdingBase.
            var panelCount = System.Math.Ceiling(wall.Length * 1000 / section.Side1.CladdingBase);
            // Connectors along one vertical line: average height in mm over the connector spacing,
            // not yet rounded.
            var connectorLR = GeometryHelper.GetWallAverageHeight(wall) * 1000 / section.Side1.ConnectorInterAx;
            // Panel width divided by the average stud spacing, minus one.
            var connectorLS = section.Side1.CladdingBase / section.Framework.AvgInter - 1;
            // Top and bottom edges over the full length, rounded up. Example: Length 5 m,
            // CladdingBase 1250, ConnectorInterAx 150, average height 3 m, AvgInter 625 and 7
            // internal positions give panelCount 4, connectorLR 20, connectorLS 1, and here
            // ceil(66.67) = 67.
            double connectorCount = System.Math.Ceiling(wall.Length * 1000 / section.Side1.ConnectorInterAx * 2);
            // Both vertical edges of every panel: 4 × 20 × 2 = 160 in the example, 227 so far.
            connectorCount += panelCount * connectorLR * 2;
            // Internal studs of every panel except the last, halved and rounded per panel: 3 ×
            // ceil(1 × 20 × 0.5) = 30, 257 so far.
            connectorCount += (panelCount - 1) * System.Math.Ceiling(connectorLS * connectorLR * 0.5);
            // Internal positions left for the last panel: 7 − 2 × 3 = 1. The next step adds ceil(1
            // × 20 × 0.5) = 10, for a total of 267.
            var lastPanelPillarPositions = pillarPositions - (connectorLS + 1) * (panelCount - 1);
            connectorCount += System.Math.Ceiling(lastPanelPillarPositions * connectorLR * 0.5);
            connectorCount = System.Math.Ceiling(connectorCount);
            // When both sides are cladded identically, the side 1 count and cladding area are
            // doubled and the side 2 block is skipped.
            AddRow(new BillOfQtysRow() { Code = section.Side1.Connector.Code, Description = section.Side1.Connector.LocalizedName, Producer = section.Side1.Connector.Producer, RowType = RowType.Connectors, Uom = Strings.UomPieces }, new BillOfQtysElement() { Name = wall.Name, Qty = connectorCount * (section.BothSidesCladding && section.BothSidesIdentical ? 2 : 1) }, r => r.Code == section.Side1.Connector.Code);
            var cladding = string.Format(Strings.BoQCladding, section.Side1.CladdingMaterial.LocalizedName, section.Side1.CladdingDepth);

            // Cladding carries no code and is matched by its formatted description only; Qty is
            // the wall area in m².
            AddRow(new BillOfQtysRow() { Description = cladding, RowType = RowType.Panel, Uom = Strings.UOMSquareMeter }, new BillOfQtysElement() { Name = wall.Name, Qty = area * (section.BothSidesCladding && section.BothSidesIdentical ? 2 : 1) }, r => r.Description == cladding);

            // A differing second side repeats the side 1 connector formula with Side2 spacing and
            // panel width, reusing pillarPositions and area. If its cladding description equals
            // side 1's, AddRow merges it into the same wall element.
            if (section.BothSidesCladding && !section.BothSidesIdentical)
            {
                panelCount = System.Math.Ceiling(wall.Length * 1000 / section.Side2.CladdingBase);
                connectorLR = GeometryHelper.GetWallAverageHeight(wall) * 1000 / section.Side2.ConnectorInterAx;
                var connectorLS2 = section.Side2.CladdingBase / section.Framework.AvgInter - 1;
                connectorCount = System.Math.Ceiling(wall.Length * 1000 / section.Side2.ConnectorInterAx * 2);
                connectorCount += panelCount * connectorLR * 2;
                connectorCount += (panelCount - 1) * System.Math.Ceiling(connectorLS2 * connectorLR * 0.5);
                lastPanelPillarPositions = pillarPositions - (connectorLS2 + 1) * (panelCount - 1);
                connectorCount += System.Math.Ceiling(lastPanelPillarPositions * connectorLR * 0.5);
                connectorCount = System.Math.Ceiling(connectorCount);
                AddRow(new BillOfQtysRow() { Code = section.Side2.Connector.Code, Description = section.Side2.Connector.LocalizedName, Producer = section.Side2.Connector.Producer, RowType = RowType.Connectors, Uom = Strings.UomPieces }, new BillOfQtysElement() { Name = wall.Name, Qty = connectorCount }, r => r.Code == section.Side2.Connector.Code);
                var cladding2 = string.Format(Strings.BoQCladding, section.Side2.CladdingMaterial.LocalizedName, section.Side2.CladdingDepth);

                AddRow(new BillOfQtysRow() { Description = cladding2, RowType = RowType.Panel, Uom = Strings.UOMSquareMeter }, new BillOfQtysElement() { Name = wall.Name, Qty = area }, r => r.Description == cladding2);
            }
            // Framing timber is added once per wall, whatever the cladding.
            Visit(wall, section.Framework);
        }

        /// <summary>
        /// Framing volume in m³, with each framework dimension in mm divided by 1000 term by term.
        /// </summary>
        private void Visit(Wall wall, WallFramework framework)
        {
            // Stud height is the average wall height minus twice Htrav in metres.
            var height = GeometryHelper.GetWallAverageHeight(wall) - 2 * framework.Htrav / 1000;
            var pillarPositions = WallVerificationHelper.EnumerateInternalPillarPositions(wall).Count();
            // Two horizontal members of height Htrav over the full wall length.
            var volume = framework.Htrav / 1000 * framework.FrameworkDepth / 1000 * wall.Length * 2;
            // Two end studs of width BmontExt over the reduced height.
            volume += framework.BmontExt / 1000 * framework.FrameworkDepth / 1000 * height * 2;
            // One internal stud of width BmontInt per internal position.
            volume += framework.BmontInt / 1000 * framework.FrameworkDepth / 1000 * height * pillarPositions;
            var m = framework.FrameworkMaterial.LocalizedName;
            // All framed walls with the same framework material share one row, filed as
            // RowType.Beam.
            AddRow(new BillOfQtysRow() { Description = Strings.BoqFramedWallElems + " - " + m, RowType = RowType.Beam, Uom = Strings.UOMCubeMeter }, new BillOfQtysElement() { Name = wall.Name, Qty = volume }, r => r.Description == Strings.BoqFramedWallElems + " - " + m);
        }

        private void Visit(Wall wall, WallSectionXlam section)
        {
            var desc = string.Format(Strings.BoQSimpleWallSectionXlam, section.Xlam.Producer, section.Xlam.Name, section.Material.LocalizedName, section.Xlam.LayersNumber, section.Xlam.LayersTotalThickness);

            if (section.IsJointed)
            {
                // The jointed suffix keeps jointed and unjointed walls of the same panel type in
                // separate rows.
                desc += " - " + Strings.Jointed;
                // A jointed section's Joint must be an XlamJointWithConnectors, otherwise this
                // cast throws InvalidCastException.
                var joint = (XlamJointWithConnectors)section.Joint;
                var connector = joint.Connector;

                // Example: a 6 m wall with PanelBase 2500 gives ceil(2.4) = 3 panels, so 2 joints.
                var panelCount = System.Math.Ceiling(wall.Length * 1000 / joint.PanelBase);
                var averageHeight = GeometryHelper.GetWallAverageHeight(wall);
                // Connectors along one joint line, rounded up: 3 m at Spacing 300 gives 10.
                var connectorLS = System.Math.Ceiling(averageHeight * 1000 / joint.Spacing);
                // Coplanar double joints take four lines per joint, 40 in the example; staggered
                // double and single with overlap take two.
                if (section.JointType == XlamJointType.CoplanarDouble)
                    connectorLS = connectorLS * 4;
                if (section.JointType == XlamJointType.StaggeredDouble || section.JointType == XlamJointType.SingleWithOverlap)
                    connectorLS = connectorLS * 2;
                // One joint between each pair of adjacent panels, 2 × 40 = 80 in the example; a
                // single-panel wall gives zero.
                var connectorCount = (panelCount - 1) * connectorLS;

                // Tongue and groove replaces the count with floor((3000 − 600) / 300) + 1 = 9 per
                // joint, 18 for the example wall.
                if (section.JointType == XlamJointType.TongueAndGroove)
                {
                    var connectorsNumberPerPanelWidth = System.Math.Floor((averageHeight * 1000 - 2 * joint.Spacing) / joint.Spacing) + 1;
                    var panelWidthNumber = panelCount - 1;
                    connectorCount = connectorsNumberPerPanelWidth * panelWidthNumber;
                }
                AddRow(new BillOfQtysRow() { Code = connector.Code, Description = connector.LocalizedName, Producer = connector.Producer, RowType = RowType.Connectors, Uom = Strings.UomPieces }, new BillOfQtysElement() { Name = wall.Name, Qty = connectorCount }, r => r.Code == connector.Code);

                // A board row is added only when the joint is also an XlamJointWithBoard.
                if (section.Joint is XlamJointWithBoard)
                {
                    var board = (XlamJointWithBoard)section.Joint;
                    // Board length is average height times joint count, doubled for coplanar
                    // double joints: 3 × 2 × 2 = 12 m.
                    var length = GeometryHelper.GetWallAverageHeight(wall) * (panelCount - 1) * (section.JointType == XlamJointType.CoplanarDouble ? 2 : 1);
                    AddRow(new BillOfQtysRow() { Description = string.Format(Strings.BoQBoard, board.BoardMaterial.Type, board.BoardMaterial.LocalizedName, board.BoardThickness), RowType = RowType.Board, Uom = Strings.UOMMeter }, new BillOfQtysElement() { Name = wall.Name, Qty = length }, r => r.Description == string.Format(Strings.BoQBoard, board.BoardMaterial.Type, board.BoardMaterial.LocalizedName, board.BoardThickness));
                }
            }
            // The panel row is added for every Xlam wall, jointed or not, with the area in m² in
            // both X and Qty.
            var row = new BillOfQtysRow() { Producer = section.Xlam.Producer, Uom = Strings.UOMSquareMeter, Description = desc, RowType = RowType.Wall };
            var area = GeometryHelper.GetWallArea(wall);
            AddRow(row, new BillOfQtysElement() { Name = wall.Name, X = area, Qty = area }, r => r.Description == row.Description);
        }

        /// <summary>
        /// Projects add no rows through this visitor.
        /// </summary>
        public void Visit(Project project)
        {
        }

        /// <summary>
        /// Foundations produce no quantities, even when ShowInBoq is set.
        /// </summary>
        public void Visit(Foundation foundation)
        {
        }

        /// <summary>
        /// Load areas produce no quantities.
        /// </summary>
        public void Visit(LoadArea loadArea)
        {
        }

        /// <summary>
        /// Linear floor loads produce no quantities.
        /// </summary>
        public void Visit(FloorLinearLoad actualLinearLoad)
        {
        }
    }
}
