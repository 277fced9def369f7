// Stand-in for netDxf (no registry serves it): writes a DxfDocument as ASCII DXF (AutoCAD 2000).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf
{
    /// <summary>
    /// Tables are gathered from the entities in the order they were added (block contents when
    /// the block is first met); names match without case and the first definition of a name wins.
    /// Handles are given out while writing, so nothing is tied to one document.
    /// </summary>
    internal class DxfWriter
    {
        private readonly DxfDocument doc;
        private readonly StringBuilder sb = new StringBuilder();
        private readonly Dictionary<string, string> handles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private int seed;
        private readonly List<Layer> layers = new List<Layer> { new Layer("0") };
        private readonly List<Linetype> linetypes = new List<Linetype> { Linetype.ByBlock, Linetype.ByLayer, Linetype.Continuous };
        private readonly List<TextStyle> styles = new List<TextStyle> { new TextStyle("Standard", "txt") };
        private readonly List<Block> blocks = new List<Block>();

        public DxfWriter(DxfDocument doc)
        {
            this.doc = doc;
        }

        public void Write(TextWriter writer)
        {
            doc.Entities.ForEach(Collect);
            WriteTables();
            Section("BLOCKS");
            BlockDef("*Model_Space", new Vector3(), new EntityObject[0], false);
            BlockDef("*Paper_Space", new Vector3(), new EntityObject[0], true);
            blocks.ForEach(b => BlockDef(b.Name, b.Origin, b.Entities, false));
            G(0, "ENDSEC");
            Section("ENTITIES");
            doc.Entities.ForEach(e => Entity(e, H("BLOCK_RECORD:*Model_Space")));
            G(0, "ENDSEC");
            WriteObjects();
            G(0, "EOF");
            string body = sb.ToString();
            sb.Clear();
            Section("HEADER");
            // The version is always AC1015 here, whatever the document's drawing variables hold,
            // while netDxf writes the version set in the document.
            Var("$ACADVER", 1, "AC1015");
            Var("$DWGCODEPAGE", 3, "ANSI_1252");
            Var("$CLAYER", 8, "0");
            Var("$TEXTSTYLE", 7, "Standard");
            Var("$LTSCALE", 40, 1.0);
            Var("$PDMODE", 70, (int)doc.DrawingVariables.PdMode);
            Var("$PDSIZE", 40, doc.DrawingVariables.PdSize);
            Var("$HANDSEED", 5, (seed + 1).ToString("X"));
            G(0, "ENDSEC");
            Section("CLASSES");
            G(0, "ENDSEC");
            writer.Write(sb.ToString());
            writer.Write(body);
        }

        private static bool Reg<T>(List<T> list, T item, Func<T, string> name) where T : class
        {
            if (item == null || list.Any(i => string.Equals(name(i), name(item), StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            list.Add(item);
            return true;
        }

        private void Collect(EntityObject e)
        {
            if (Reg(layers, e.Layer, l => l.Name))
            {
                Reg(linetypes, e.Layer.Linetype, l => l.Name);
            }
            Reg(linetypes, e.Linetype, l => l.Name);
            Reg(styles, (e as Text)?.Style ?? (e as MText)?.Style, s => s.Name);
            if (e is Insert insert && Reg(blocks, insert.Block, b => b.Name))
            {
                insert.Block.Entities.ForEach(Collect);
            }
        }

        private string H(string key) => handles.TryGetValue(key, out string h) ? h : handles[key] = Next();

        private string Next() => (++seed).ToString("X");

        private void G(int code, object value)
        {
            string text = value is double d
                ? (double.IsNaN(d) || double.IsInfinity(d) ? 0 : d).ToString("0.###############", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            sb.Append(code.ToString().PadLeft(3)).Append("\r\n").Append(text).Append("\r\n");
        }

        private void XY(int code, double x, double y)
        {
            G(code, x);
            G(code + 10, y);
        }

        private void XYZ(int code, double x, double y, double z)
        {
            XY(code, x, y);
            G(code + 20, z);
        }

        private void Section(string name)
        {
            G(0, "SECTION");
            G(2, name);
        }

        private void Var(string name, int code, object value)
        {
            G(9, name);
            G(code, value);
        }

        /// <summary>
        /// The file is in code page 1252: Latin-1 letters are written as they are, other characters
        /// past ASCII as \U+XXXX; line breaks become the MTEXT paragraph code (or a space) and other
        /// control characters spaces.
        /// </summary>
        private static string Esc(string s, string lineBreak = " ")
        {
            var b = new StringBuilder();
            foreach (char c in (s ?? "").Replace("\r\n", "\n"))
            {
                if (c == '\n')
                    b.Append(lineBreak);
                else if (c < ' ')
                    b.Append(' ');
                else if (c > '~' && c < '\u00A0' || c > '\u00FF')
                    b.Append("\\U+").Append(((int)c).ToString("X4"));
                else
                    b.Append(c);
            }
            return b.ToString();
        }

        private void Table(string name, int count)
        {
            G(0, "TABLE");
            G(2, name);
            G(5, H("T:" + name));
            G(330, "0");
            G(100, "AcDbSymbolTable");
            G(70, count);
            if (name == "DIMSTYLE")
            {
                G(100, "AcDbDimStyleTable");
            }
        }

        private void Entry(string table, string subclass, string name, bool flags = true)
        {
            G(0, table);
            G(table == "DIMSTYLE" ? 105 : 5, H(table + ":" + name));
            G(330, H("T:" + table));
            G(100, "AcDbSymbolTableRecord");
            G(100, subclass);
            G(2, Esc(name));
            if (flags)
            {
                G(70, 0);
            }
        }

        private void WriteTables()
        {
            Section("TABLES");
            Table("VPORT", doc.VPorts.Count);
            foreach (var vport in doc.VPorts)
            {
                Entry("VPORT", "AcDbViewportTableRecord", vport.Key);
                XY(10, 0, 0);
                XY(11, 1, 1);
                XY(12, vport.Value.ViewCenter.X, vport.Value.ViewCenter.Y);
                XY(13, 0, 0);
                XY(14, 0.5, 0.5);
                XY(15, 0.5, 0.5);
                XYZ(16, 0, 0, 1);
                XYZ(17, 0, 0, 0);
                double height = vport.Value.ViewHeight;
                G(40, height > 0 && !double.IsInfinity(height) ? height : 10);
                G(41, 1.0);
                G(42, 50.0);
                G(43, 0.0);
                G(44, 0.0);
                G(50, 0.0);
                G(51, 0.0);
                G(71, 0);
                G(72, 1000);
                G(73, 1);
                G(74, 3);
                G(75, 0);
                G(76, 0);
                G(77, 0);
                G(78, 0);
            }
            G(0, "ENDTAB");

            Table("LTYPE", linetypes.Count);
            foreach (var linetype in linetypes)
            {
                Entry("LTYPE", "AcDbLinetypeTableRecord", linetype.Name);
                G(3, linetype.Description);
                G(72, 65);
                G(73, linetype.Pattern.Length);
                G(40, linetype.Pattern.Sum(Math.Abs));
                foreach (double length in linetype.Pattern)
                {
                    G(49, length);
                    G(74, 0);
                }
            }
            G(0, "ENDTAB");

            Table("LAYER", layers.Count);
            foreach (var layer in layers)
            {
                Entry("LAYER", "AcDbLayerTableRecord", layer.Name);
                short color = layer.Color == null || layer.Color.Index < 1 || layer.Color.Index > 255 ? (short)7 : layer.Color.Index;
                G(62, layer.IsVisible ? color : -color);
                G(6, layer.Linetype?.Name ?? "Continuous");
                // Lineweight is always written as Default (-3) here, while netDxf writes each
                // layer's own lineweight.
                G(370, -3);
                G(390, H("PLOTSTYLE:Normal"));
            }
            G(0, "ENDTAB");

            Table("STYLE", styles.Count);
            foreach (var style in styles)
            {
                Entry("STYLE", "AcDbTextStyleTableRecord", style.Name);
                // Height, width factor and oblique angle are fixed here, while netDxf writes the
                // values each TextStyle holds.
                G(40, 0.0);
                G(41, 1.0);
                G(50, 0.0);
                G(71, 0);
                G(42, 2.5);
                G(3, style.FontFile);
                G(4, "");
            }
            G(0, "ENDTAB");

            Table("VIEW", 0);
            G(0, "ENDTAB");
            Table("UCS", 0);
            G(0, "ENDTAB");
            Table("APPID", 1);
            Entry("APPID", "AcDbRegAppTableRecord", "ACAD");
            G(0, "ENDTAB");
            Table("DIMSTYLE", 1);
            Entry("DIMSTYLE", "AcDbDimStyleTableRecord", "Standard");
            G(0, "ENDTAB");

            Table("BLOCK_RECORD", blocks.Count + 2);
            foreach (string name in new[] { "*Model_Space", "*Paper_Space" }.Concat(blocks.Select(b => b.Name)))
            {
                Entry("BLOCK_RECORD", "AcDbBlockTableRecord", name, false);
                G(340, name == "*Model_Space" ? H("LAYOUT:Model") : name == "*Paper_Space" ? H("LAYOUT:Layout1") : "0");
            }
            G(0, "ENDTAB");
            G(0, "ENDSEC");
        }

        private void BlockDef(string name, Vector3 origin, IEnumerable<EntityObject> entities, bool paper)
        {
            string record = H("BLOCK_RECORD:" + name);
            G(0, "BLOCK");
            G(5, Next());
            G(330, record);
            G(100, "AcDbEntity");
            if (paper)
            {
                G(67, 1);
            }
            G(8, "0");
            G(100, "AcDbBlockBegin");
            G(2, Esc(name));
            G(70, 0);
            XYZ(10, origin.X, origin.Y, origin.Z);
            G(3, Esc(name));
            G(1, "");
            foreach (var entity in entities)
            {
                Entity(entity, record);
            }
            G(0, "ENDBLK");
            G(5, Next());
            G(330, record);
            G(100, "AcDbEntity");
            if (paper)
            {
                G(67, 1);
            }
            G(8, "0");
            G(100, "AcDbBlockEnd");
        }

        private void Common(EntityObject e, string type, string owner, string subclass)
        {
            G(0, type);
            G(5, Next());
            G(330, owner);
            G(100, "AcDbEntity");
            G(8, Esc(e.Layer?.Name ?? "0"));
            if (e.Linetype != null && !e.Linetype.Name.Equals("ByLayer", StringComparison.OrdinalIgnoreCase))
            {
                G(6, e.Linetype.Name);
            }
            if ((e.Color?.Index ?? 256) != 256)
            {
                G(62, e.Color.Index);
            }
            if (e.LinetypeScale != 1)
            {
                G(48, e.LinetypeScale);
            }
            // No lineweight is written for entities here, while netDxf writes each entity's
            // lineweight.
            G(100, subclass);
        }

        private void Entity(EntityObject e, string owner)
        {
            // Only these entity types are written; any other, Line and Arc among them, is skipped
            // without notice, while netDxf writes every entity type it supports.
            switch (e)
            {
                case LwPolyline p:
                    Common(e, "LWPOLYLINE", owner, "AcDbPolyline");
                    G(90, p.Vertexes.Count);
                    G(70, p.Closed ? 1 : 0);
                    Vertexes(p, true);
                    break;
                case Circle c:
                    Common(e, "CIRCLE", owner, "AcDbCircle");
                    XYZ(10, c.Center.X, c.Center.Y, 0);
                    G(40, c.Radius);
                    break;
                case Entities.Point pt:
                    Common(e, "POINT", owner, "AcDbPoint");
                    XYZ(10, pt.Position.X, pt.Position.Y, pt.Position.Z);
                    break;
                case Text t:
                    Common(e, "TEXT", owner, "AcDbText");
                    XYZ(10, t.Position.X, t.Position.Y, 0);
                    G(40, t.Height);
                    G(1, Esc(t.Value));
                    G(7, Esc(t.Style?.Name ?? "Standard"));
                    // Only MiddleCenter is kept; any other alignment comes out as the default left
                    // baseline, while netDxf writes the text's own alignment.
                    bool centred = t.Alignment == TextAlignment.MiddleCenter;
                    G(72, centred ? 1 : 0);
                    if (centred)
                    {
                        XYZ(11, t.Position.X, t.Position.Y, 0);
                    }
                    G(100, "AcDbText");
                    G(73, centred ? 2 : 0);
                    break;
                case MText m:
                    Common(e, "MTEXT", owner, "AcDbMText");
                    XYZ(10, m.Position.X, m.Position.Y, 0);
                    G(40, m.Height);
                    G(41, m.RectangleWidth);
                    G(71, (int)m.AttachmentPoint);
                    G(72, 1);
                    // Chunks of at most 250 characters, never cut inside an escape such as \U+00E8.
                    string s = Esc(m.Value, "\\P");
                    int i = 0;
                    while (s.Length - i > 250)
                    {
                        int cut = s.LastIndexOf('\\', i + 249, 7);
                        int n = cut > i ? cut - i : 250;
                        G(3, s.Substring(i, n));
                        i += n;
                    }
                    G(1, s.Substring(i));
                    G(7, Esc(m.Style?.Name ?? "Standard"));
                    double angle = m.Rotation * Math.PI / 180;
                    XYZ(11, Math.Cos(angle), Math.Sin(angle), 0);
                    break;
                case Insert insert:
                    Common(e, "INSERT", owner, "AcDbBlockReference");
                    G(2, Esc(insert.Block.Name));
                    XYZ(10, insert.Position.X, insert.Position.Y, 0);
                    // Scale and attributes are not written, so every block reference comes out at
                    // scale 1 with no attributes, while netDxf writes both.
                    G(50, insert.Rotation);
                    break;
                case Hatch h:
                    WriteHatch(h, owner);
                    break;
            }
        }

        private void Vertexes(LwPolyline p, bool bulges)
        {
            foreach (var v in p.Vertexes)
            {
                XY(10, v.Position.X, v.Position.Y);
                if (bulges && v.Bulge != 0)
                {
                    G(42, v.Bulge);
                }
            }
        }

        /// <summary>
        /// Each boundary entity is copied in as a loop: a polyline as a polyline path, a circle as
        /// one full arc. Pattern lines are scaled and turned into drawing coordinates.
        /// </summary>
        private void WriteHatch(Hatch h, string owner)
        {
            var pattern = h.Pattern;
            Common(h, "HATCH", owner, "AcDbHatch");
            // Elevation and normal are fixed here, while netDxf writes the hatch's own.
            XYZ(10, 0, 0, 0);
            XYZ(210, 0, 0, 1);
            G(2, pattern.Name);
            G(70, pattern.IsSolid ? 1 : 0);
            G(71, 0);
            // Boundary edges other than polylines and circles are dropped here, whereas netDxf
            // also writes lines, arcs, ellipses and splines.
            var loops = h.BoundaryPaths.SelectMany(p => p.Edges).Where(e => e is LwPolyline || e is Circle).ToList();
            G(91, loops.Count);
            foreach (var loop in loops)
            {
                if (loop is LwPolyline p)
                {
                    bool bulge = p.Vertexes.Any(v => v.Bulge != 0);
                    G(92, 3);
                    G(72, bulge ? 1 : 0);
                    G(73, p.Closed ? 1 : 0);
                    G(93, p.Vertexes.Count);
                    Vertexes(p, bulge);
                }
                else
                {
                    var c = (Circle)loop;
                    G(92, 1);
                    G(93, 1);
                    G(72, 2);
                    XY(10, c.Center.X, c.Center.Y);
                    G(40, c.Radius);
                    G(50, 0.0);
                    G(51, 360.0);
                    G(73, 1);
                }
                G(97, 0);
            }
            G(75, 0);
            G(76, 1);
            if (!pattern.IsSolid)
            {
                G(52, pattern.Angle);
                G(41, pattern.Scale);
                G(77, 0);
                G(78, pattern.Lines.Length);
                double r = pattern.Angle * Math.PI / 180;
                foreach (var line in pattern.Lines)
                {
                    double a = r + line[0] * Math.PI / 180, s = pattern.Scale;
                    G(53, line[0] + pattern.Angle);
                    G(43, s * (line[1] * Math.Cos(r) - line[2] * Math.Sin(r)));
                    G(44, s * (line[1] * Math.Sin(r) + line[2] * Math.Cos(r)));
                    G(45, s * (line[3] * Math.Cos(a) - line[4] * Math.Sin(a)));
                    G(46, s * (line[3] * Math.Sin(a) + line[4] * Math.Cos(a)));
                    G(79, 0);
                }
            }
            G(98, 0);
        }

        private void Dictionary(string type, string key, string owner, params string[] entries)
        {
            G(0, type);
            G(5, H(key));
            G(330, owner);
            G(100, "AcDbDictionary");
            G(281, 1);
            for (int i = 0; i < entries.Length; i += 2)
            {
                G(3, entries[i]);
                G(350, H(entries[i + 1]));
            }
        }

        private void Layout(string name, int order, string block)
        {
            G(0, "LAYOUT");
            G(5, H("LAYOUT:" + name));
            G(330, H("D:ACAD_LAYOUT"));
            G(100, "AcDbPlotSettings");
            G(1, "");
            G(2, "none_device");
            G(4, "");
            G(6, "");
            for (int code = 40; code <= 49; code++)
            {
                G(code, 0.0);
            }
            G(140, 0.0);
            G(141, 0.0);
            G(142, 1.0);
            G(143, 1.0);
            G(70, order == 0 ? 1712 : 688);
            G(72, 1);
            G(73, 0);
            G(74, 5);
            G(7, "");
            G(75, 16);
            G(147, 1.0);
            G(148, 0.0);
            G(149, 0.0);
            G(100, "AcDbLayout");
            G(1, name);
            G(70, 1);
            G(71, order);
            XY(10, 0, 0);
            XY(11, 420, 297);
            XYZ(12, 0, 0, 0);
            XYZ(14, 0, 0, 0);
            XYZ(15, 0, 0, 0);
            G(146, 0.0);
            XYZ(13, 0, 0, 0);
            XYZ(16, 1, 0, 0);
            XYZ(17, 0, 1, 0);
            G(76, 0);
            G(330, H("BLOCK_RECORD:" + block));
        }

        private void WriteObjects()
        {
            Section("OBJECTS");
            Dictionary("DICTIONARY", "D:ROOT", "0", "ACAD_GROUP", "D:ACAD_GROUP", "ACAD_LAYOUT", "D:ACAD_LAYOUT",
                "ACAD_MLINESTYLE", "D:ACAD_MLINESTYLE", "ACAD_PLOTSTYLENAME", "D:ACAD_PLOTSTYLENAME");
            Dictionary("DICTIONARY", "D:ACAD_GROUP", H("D:ROOT"));
            Dictionary("DICTIONARY", "D:ACAD_LAYOUT", H("D:ROOT"), "Layout1", "LAYOUT:Layout1", "Model", "LAYOUT:Model");
            Dictionary("DICTIONARY", "D:ACAD_MLINESTYLE", H("D:ROOT"), "Standard", "MLINESTYLE:Standard");
            Dictionary("ACDBDICTIONARYWDFLT", "D:ACAD_PLOTSTYLENAME", H("D:ROOT"), "Normal", "PLOTSTYLE:Normal");
            G(100, "AcDbDictionaryWithDefault");
            G(340, H("PLOTSTYLE:Normal"));
            G(0, "ACDBPLACEHOLDER");
            G(5, H("PLOTSTYLE:Normal"));
            G(330, H("D:ACAD_PLOTSTYLENAME"));
            G(0, "MLINESTYLE");
            G(5, H("MLINESTYLE:Standard"));
            G(330, H("D:ACAD_MLINESTYLE"));
            G(100, "AcDbMlineStyle");
            G(2, "Standard");
            G(70, 0);
            G(3, "");
            G(62, 256);
            G(51, 90.0);
            G(52, 90.0);
            G(71, 2);
            foreach (double offset in new[] { 0.5, -0.5 })
            {
                G(49, offset);
                G(62, 256);
                G(6, "BYLAYER");
            }
            Layout("Model", 0, "*Model_Space");
            Layout("Layout1", 1, "*Paper_Space");
            G(0, "ENDSEC");
        }
    }
}
