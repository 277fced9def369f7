// Stand-in for netDxf (no registry serves it): document, vectors and colours of the DXF exports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace netDxf
{
    public struct Vector2
    {
        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    public struct Vector3
    {
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// An AutoCAD colour index: 0 is by block, 256 by layer.
    /// </summary>
    public class AciColor
    {
        private AciColor(short index)
        {
            Index = index;
        }

        internal short Index { get; }

        public static AciColor ByLayer => new AciColor(256);
        public static AciColor ByBlock => new AciColor(0);
        public static AciColor Default => new AciColor(7);
        public static AciColor Blue => new AciColor(5);
        public static AciColor LightGray => new AciColor(9);

        public static AciColor FromCadIndex(short index) => new AciColor(index);
    }

    /// <summary>
    /// A drawing: model space entities in the order they were added, plus the active viewport and
    /// header variables. Layers, line types, text styles and blocks are taken from the entities
    /// when the drawing is saved.
    /// </summary>
    public partial class DxfDocument
    {
        internal readonly List<EntityObject> Entities = new List<EntityObject>();

        public Dictionary<string, VPort> VPorts { get; } =
            new Dictionary<string, VPort>(StringComparer.OrdinalIgnoreCase) { { "*Active", new VPort() } };

        public HeaderVariables DrawingVariables { get; } = new HeaderVariables();

        /// <summary>
        /// The lightweight polylines added to model space (not those inside blocks or hatches).
        /// </summary>
        public IEnumerable<LwPolyline> LwPolylines => Entities.OfType<LwPolyline>();

        public void AddEntity(EntityObject entity)
        {
            Entities.Add(entity);
        }

        /// <summary>
        /// Writes the drawing as ASCII DXF (AutoCAD 2000, code page 1252) and leaves the stream open.
        /// </summary>
        public void Save(Stream stream)
        {
            using (var writer = new StreamWriter(stream, System.Text.Encoding.GetEncoding(1252), 4096, true))
            {
                new DxfWriter(this).Write(writer);
            }
        }
    }
}
