/*
 * Draws two wall schedules into a DXF document as polylines and MText: a two-column table of wall
 * names and section names, and 3 units to its right with the same top edge, a table describing
 * each distinct wall section in use. Only walls flagged ShowInDxf are listed, sorted by name.
 * PrintWallTable is the entry point and drops the top 4 units below the given origin; PrintTable1
 * calls PrintTable2 itself, so calling PrintTable1 alone still draws both. Each table is a fixed
 * header block followed by a body whose height is computed up front from its row count.
 */
using netDxf.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using netDxf;
using netDxf.Entities;
using Point = System.Windows.Point;

namespace ModelExport
{
    public class DxfExportWallTable
    {
        private netDxf.DxfDocument document { get; set; }

        /// <summary>
        /// Sets the text size and, plus 0.1, the row pitch of the walls table; the sections table
        /// ignores it and uses a fixed 0.2.
        /// </summary>
        public double TextHeight { get; set; } = 0.2;

        public Point DxfOrigin { get; set; }
        public Point ModelOrigin { get; set; }

        public DxfExportWallTable(DxfDocument document)
        {
            this.document = document;
        }

        public void PrintWallTable(Project project, Point origin)
        {
            PrintTable1(project, new Point(origin.X, origin.Y - 4));
        }

        /// <summary>
        /// The table is 10 units wide with a 3-wide name column, and its header is one unit tall,
        /// split into a title half and a column-heading half.
        /// </summary>
        public void PrintTable1(Project project, Point origin)
        {
            double width = 10;
            double rh = 1;
            double th = TextHeight + 0.1;
            double offset = 0.2;
            double lateral = 3;
            double typeColumnWidth = width - lateral;

            double xMin = origin.X;
            double xMax = origin.X + width;
            double y = origin.Y;

            // tabellen
            LwPolyline poly = new LwPolyline(new List<Vector2>
            {
                new Vector2(xMin, origin.Y - rh),
                new Vector2(xMin, origin.Y),
                new Vector2(xMax, origin.Y),
                new Vector2(xMax, origin.Y - rh),
                new Vector2(xMin, origin.Y - rh),
                new Vector2(xMin, origin.Y - rh/2),
                new Vector2(xMax, origin.Y - rh/2),
                new Vector2(xMax, y - rh),
                new Vector2(xMin + lateral, y - rh),
                new Vector2(xMin + lateral, y - rh/2)
            }, false);
            // The open polyline traces the header outline, then the midline at rh/2, then a column
            // divider in the lower half only, so the title spans the full width.
            document.AddEntity(poly);

            // The title sits a quarter of the header height below the top and the column headings
            // sit at three quarters, the centres of the two halves.
            document.AddEntity(new netDxf.Entities.MText(Strings.Walls.ToUpper(), new Vector2(xMin + width / 2, y - rh / 4), TextHeight, width)
            { Style = DxfExportHelper.TextStyle, AttachmentPoint = MTextAttachmentPoint.MiddleCenter });

            document.AddEntity(new netDxf.Entities.MText(Strings.Wall.ToUpper(), new Vector2(xMin + lateral / 2, y - rh * 3 / 4), TextHeight, width)
            { Style = DxfExportHelper.TextStyle, AttachmentPoint = MTextAttachmentPoint.MiddleCenter });

            document.AddEntity(new netDxf.Entities.MText(Strings.Type.ToUpper(), new Vector2(xMin + lateral + typeColumnWidth / 2, y - rh * 3 / 4), TextHeight, width)
            { Style = DxfExportHelper.TextStyle, AttachmentPoint = MTextAttachmentPoint.MiddleCenter });

            // The ShowInDxf filter runs over all elements before the type filter, and the ordering
            // by Name decides the row order below.
            List<Wall> walls = project.Elements.Where(e => e.ShowInDxf).OfType<Wall>().ToList();
            walls = walls.OrderBy(i => i.Name).ToList();
            y = origin.Y - rh;

            // Body height follows the row pitch th; with the default 0.3 and 4 walls this is 1.2 +
            // 0.4 = 1.6. With no walls only the 0.4 padding frame is drawn.
            double th2 = th * walls.Count + offset * 2;
            double yMin = y - th2;

            LwPolyline poly2 = new LwPolyline(new List<Vector2>
            {
                new Vector2(xMin, y),
                new Vector2(xMax, y),
                new Vector2(xMax, yMin),
                new Vector2(xMin, yMin),
                new Vector2(xMin, y),
                new Vector2(xMin + lateral, y),
                new Vector2(xMin + lateral, yMin)
            }, false);
            document.AddEntity(poly2);

            for (int k = 0; k < walls.Count; k++)
            {
                Wall wall = walls[k];
                // Row k is centred at y - 0.3 - th·k, so with the default pitch of 0.3 the rows
                // sit 0.3, 0.6 and 0.9 below the header, inside the 0.2 padding. The name wraps at
                // the 3-unit column width and the section name at the type column width.
                document.AddEntity(new netDxf.Entities.MText(wall.Name, new Vector2(xMin + offset, y - offset - th * k - 0.1), TextHeight, lateral)
                { Style = DxfExportHelper.TextStyle, AttachmentPoint = MTextAttachmentPoint.MiddleLeft });

                document.AddEntity(new netDxf.Entities.MText(wall.WallSection.Name, new Vector2(xMin + lateral + offset, y - offset - th * k - 0.1), TextHeight, typeColumnWidth)
                {
                    Style = DxfExportHelper.TextStyle,
                    AttachmentPoint = MTextAttachmentPoint.MiddleLeft
                });
            }

            // The second table starts 3 units right of this one at the same top edge, regardless
            // of this body's height.
            PrintTable2(project, new Point(xMax + 3, origin.Y));
        }

        /// <summary>
        /// Lists each distinct WallSection referenced by a shown wall once, sorted by name, with
        /// its properties as multi-line MText. The table is 25 wide with a 7-wide type column.
        /// </summary>
        public void PrintTable2(Project project, Point origin)
        {
            List<WallSection> wallSections = project.Elements.Where(e => e.ShowInDxf).OfType<Wall>().ToList()
                .Select(i => i.WallSection)
                .Distinct()
                .OrderBy(i => i.Name).ToList();

            double width = 25;
            double rh = 1;
            double th = 0.2;
            double th2 = th + 0.1;
            double offset = 0.2;
            double typeColumnWidth = 7;
            double propertiesColumnWidth = width - typeColumnWidth;

            double xMin = origin.X;
            double xMax = origin.X + width;
            double y2 = origin.Y;

            // tabellen
            LwPolyline poly = new LwPolyline(new List<Vector2>
            {
                new Vector2(xMin, origin.Y - rh),
                new Vector2(xMin, origin.Y),
                new Vector2(xMax, origin.Y),
                new Vector2(xMax, origin.Y - rh),
                new Vector2(xMin, origin.Y - rh),
                new Vector2(xMin, origin.Y - rh/2),
                new Vector2(xMax, origin.Y - rh/2),
                new Vector2(xMax, y2 - rh),
                new Vector2(xMin + typeColumnWidth, y2 - rh),
                new Vector2(xMin + typeColumnWidth, y2 - rh / 2)
            }, false);
            document.AddEntity(poly);

            document.AddEntity(new netDxf.Entities.MText(Strings.TypesDescription.ToUpper(), new Vector2(xMin + width / 2, y2 - rh / 4), th, width)
            { Style = DxfExportHelper.TextStyle, AttachmentPoint = MTextAttachmentPoint.MiddleCenter });

            document.AddEntity(new netDxf.Entities.MText(Strings.Type.ToUpper(), new Vector2(xMin + typeColumnWidth / 2, y2 - rh * 3 / 4), th, width)
            { Style = DxfExportHelper.TextStyle, AttachmentPoint = MTextAttachmentPoint.MiddleCenter });

            document.AddEntity(new netDxf.Entities.MText(Strings.Properties.ToUpper(), new Vector2(xMin + typeColumnWidth + propertiesColumnWidth / 2, y2 - rh * 3 / 4), th, width)
            { Style = DxfExportHelper.TextStyle, AttachmentPoint = MTextAttachmentPoint.MiddleCenter });

            y2 = origin.Y - rh;
            // The four predicates split sections by class and flag, so a section falls in at most
            // one count. The counts size the body frame before any row is drawn.
            int count1 = wallSections.FindAll(i => IsFramework1(i)).Count;
            int count2 = wallSections.FindAll(i => IsFramework2(i)).Count;
            int count3 = wallSections.FindAll(i => IsXlam(i)).Count;
            int count4 = wallSections.FindAll(i => IsJointedXlam(i)).Count;

            // Each row height is 0.4 padding plus a fixed number of 0.3 line pitches: 1.9 for
            // one-sided framework, 2.8 for two-sided, 1.0 for plain Xlam and 1.9 for jointed Xlam.
            // For example, two one-sided sections and one plain Xlam give a body of 4.8.
            double sectionH1 = 2 * offset + 5 * th2;
            double sectionH2 = 2 * offset + 8 * th2;
            double sectionH3 = 2 * offset + 2 * th2;
            double sectionH4 = 2 * offset + 5 * th2;

            double th3 = count1 * sectionH1 + count2 * sectionH2 + count3 * sectionH3 + count4 * sectionH4;
            double y2Min = y2 - th3;

            LwPolyline poly2 = new LwPolyline(new List<Vector2>
            {
                new Vector2(xMin, y2),
                new Vector2(xMax, y2),
                new Vector2(xMax, y2Min),
                new Vector2(xMin, y2Min),
                new Vector2(xMin, y2),
                new Vector2(xMin + typeColumnWidth, y2),
                new Vector2(xMin + typeColumnWidth, y2Min)
            }, false);
            document.AddEntity(poly2);

            // ycur steps down by the same per-category heights used for th3, so the last separator
            // lands on the frame's bottom edge; changing one set of heights without the other
            // misaligns them.
            double ycur = y2;
            foreach (WallSection section in wallSections)
            {
                // The name is centred 0.3 below the row top, while the properties block hangs by
                // its top-left corner 0.2 below the row top.
                document.AddEntity(new netDxf.Entities.MText(section.Name, new Vector2(xMin + offset, ycur - offset - 0.1), th, typeColumnWidth)
                { Style = DxfExportHelper.TextStyle, AttachmentPoint = MTextAttachmentPoint.MiddleLeft });

                if (IsFramework1(section) || IsFramework2(section))
                {
                    var frameworkSection = (WallSectionFramework)section;
                    var framework = frameworkSection.Framework;
                    // \P is the MText paragraph break, so each appended segment becomes its own
                    // line inside the properties column.
                    string text = $"{Strings.Studs}: {framework.FrameworkMaterial.LocalizedShortName} - {Strings.Internal} {framework.BmontInt}x{framework.FrameworkDepth} mm; {Strings.External} {framework.BmontExt}x{framework.FrameworkDepth} mm";
                    // DxfWallSpacing is capitalised here, and FirstCharToUpper throws if that
                    // string is empty.
                    text += $"\\P{FirstCharToUpper(Strings.DxfWallSpacing)}: {framework.AvgInter} mm";
                    text += $"\\P{Strings.TopAndBottomPlates}: {framework.FrameworkMaterial.LocalizedShortName} - {framework.Htrav}x{framework.FrameworkDepth} mm";
                    text += $"\\P{Strings.CladdingMaterialSide1}: {frameworkSection.Side1.CladdingMaterial.LocalizedName.TrimNorm()} {Strings.Thick} {frameworkSection.Side1.CladdingDepth} mm";
                    // The connector label comes from the runtime class name of the connector
                    // object; an unmatched name yields an empty label, leaving only the localized
                    // name.
                    text += $"\\P{Strings.PanelFrameConnector} {Strings.Side} 1: {getConnectorTypeName(frameworkSection.Side1.Connector.GetType().Name)} {frameworkSection.Side1.Connector.LocalizedName}, {Strings.DxfWallConnectorSpacing} {frameworkSection.Side1.ConnectorInterAx} mm";

                    if (IsFramework2(section))
                    {
                        // Identical sides repeat side 1's cladding and connector data under the
                        // side 2 labels.
                        if (frameworkSection.BothSidesIdentical)
                        {
                            text += $"\\P{Strings.CladdingMaterialSide2}: {frameworkSection.Side1.CladdingMaterial.LocalizedName.TrimNorm()} {Strings.Thick} {frameworkSection.Side1.CladdingDepth} mm";
                            text += $"\\P{Strings.PanelFrameConnector} {Strings.Side} 2: {getConnectorTypeName(frameworkSection.Side1.Connector.GetType().Name)} {frameworkSection.Side1.Connector.LocalizedName}, {Strings.DxfWallConnectorSpacing} {frameworkSection.Side1.ConnectorInterAx} mm";
                        }
                        else
                        {
                            text += $"\\P{Strings.CladdingMaterialSide2}: {frameworkSection.Side2.CladdingMaterial.LocalizedName.TrimNorm()} {Strings.Thick} {frameworkSection.Side2.CladdingDepth} mm";
                            text += $"\\P{Strings.PanelFrameConnector} {Strings.Side} 2: {getConnectorTypeName(frameworkSection.Side2.Connector.GetType().Name)} {frameworkSection.Side2.Connector.LocalizedName}, {Strings.DxfWallConnectorSpacing} {frameworkSection.Side2.ConnectorInterAx} mm";
                        }


                    }
                    document.AddEntity(new netDxf.Entities.MText(text, new Vector2(xMin + typeColumnWidth + offset, ycur - offset), th, propertiesColumnWidth)
                    { Style = DxfExportHelper.TextStyle, AttachmentPoint = MTextAttachmentPoint.TopLeft });
                    // BothSidesCladding is the same flag IsFramework2 tests, so this step matches
                    // the height counted for the row.
                    ycur -= frameworkSection.BothSidesCladding ? sectionH2 : sectionH1;
                }
                else
                {
                    var ws = (WallSectionXlam)section;
                    string text = $"{ws.Xlam.Name} - {Strings.Thick} {ws.Xlam.LayersTotalThickness} mm - {ws.Xlam.LayersNumber} s";
                    // Spaces are stripped from the layer build-up text before the orientation note
                    // is appended on the same line.
                    text += $"\\P{ws.Xlam.LayersText.Replace(" ", "")}";
                    bool isVertical = XlamProperties.IsExternalVertical(ws);
                    text += $" - {Strings.PIXlamExternalLayers} {(isVertical? Strings.Vertical.ToLower(): Strings.Horizontal.ToLower())} ";
                    if (ws.IsJointed)
                    {
                        text += $"\\P{Strings.Joint}: {ws.JointType.GetEnumDescription()}";
                        // Board and connector joints each add one line; any other joint type adds
                        // only the joint description.
                        if (ws.Joint is XlamJointWithBoard)
                        {
                            XlamJointWithBoard board = (XlamJointWithBoard)ws.Joint;
                            text += $"\\P{Strings.WallXlamJointBoard}: {board.BoardMaterial.LocalizedName.TrimNorm()} {Strings.Thick} {board.BoardThickness} mm";
                        }
                        if (ws.Joint is XlamJointWithConnectors)
                        {
                            XlamJointWithConnectors connector = (XlamJointWithConnectors)ws.Joint;
                            text += $"\\P{Strings.WallConnector} {connector.Connector.LocalizedName} {Strings.DxfWallConnectorSpacing} {connector.Spacing} mm";
                        }
                    }
                    document.AddEntity(new netDxf.Entities.MText(text, new Vector2(xMin + typeColumnWidth + offset, ycur - offset), th, propertiesColumnWidth)
                    { Style = DxfExportHelper.TextStyle, AttachmentPoint = MTextAttachmentPoint.TopLeft });
                    // IsJointed chooses between the two Xlam heights exactly as the count
                    // predicates did.
                    ycur -= ws.IsJointed ? sectionH4 : sectionH3;
                }
                // A full-width separator is drawn at the new ycur after every row.
                document.AddEntity(new LwPolyline(new List<Vector2>
                {
                    new Vector2(xMin, ycur),
                    new Vector2(xMax, ycur)
                }, false));
            }
        }

        /// <summary>
        /// Upper-cases only the first character, using ToUpper's current culture, and keeps the
        /// rest; for example "spacing" becomes "Spacing". Null and empty input throw instead of
        /// returning.
        /// </summary>
        public static string FirstCharToUpper(string input)
        {
            switch (input)
            {
                case null: throw new ArgumentNullException(nameof(input));
                case "": throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));
                default: return input.First().ToString().ToUpper() + input.Substring(1);
            }
        }

        /// <summary>
        /// Maps a connector's simple class name to its localized type label; matching is on exact
        /// names, so a derived class or any other type returns an empty string.
        /// </summary>
        private string getConnectorTypeName(string type)
        {
            switch (type)
            {
                case "PlatesScrewConnector":
                    return Strings.ConnectorPlatesScrewTab;
                case "TotalThreadScrew":
                    return Strings.ConnectorTotalThreadScrew;
                case "PartialThreadScrew":
                    return Strings.ConnectorPartialThreadScrew;
                case "SmoothNailConnector":
                    return Strings.ConnectorSmoothNail;
                case "RingNailConnector":
                    return Strings.ConnectorRingNail;
                case "AnkerNailConnector":
                    return Strings.ConnectorAnkerNail;
                case "StapleConnector":
                    return Strings.ConnectorStaple;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Framework section with cladding on one side only; IsFramework2 is its complement among
        /// framework sections.
        /// </summary>
        private bool IsFramework1(WallSection i)
        {
            return i is WallSectionFramework && !((WallSectionFramework)i).BothSidesCladding;
        }

        private bool IsFramework2(WallSection i)
        {
            return i is WallSectionFramework && ((WallSectionFramework)i).BothSidesCladding;
        }

        /// <summary>
        /// The Xlam counterparts split on IsJointed the same way.
        /// </summary>
        private bool IsXlam(WallSection i)
        {
            return i is WallSectionXlam && !((WallSectionXlam)i).IsJointed;
        }

        private bool IsJointedXlam(WallSection i)
        {
            return i is WallSectionXlam && ((WallSectionXlam)i).IsJointed;
        }
    }
}
