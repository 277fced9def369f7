// Stand-in for Xbim (no registry serves it): meshes for the IFC import. It meshes only extruded polyline solids (IfcExtrudedAreaSolid of an IfcArbitraryClosedProfileDef with an IfcPolyline, placed by IfcLocalPlacement and IfcAxis2Placement3D); all other IFC geometry is skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xbim.Common.Geometry;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.IO;
using XbimGeometry.Interfaces;

namespace XbimGeometry.Interfaces
{
    public enum XbimGeometryType { PolyhedronBinary }

    public interface IXbimShapeGeometryData
    {
        byte[] ShapeData { get; }
    }
}

namespace Xbim.Common.Geometry
{
    public struct XbimVector3D
    {
        public double X, Y, Z;

        public XbimVector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct XbimQuaternion
    {
        public double X, Y, Z, W;
    }

    /// <summary>
    /// A unit normal in two bytes: U is the angle around Z in 256ths of a turn, V the angle from +Z
    /// in 255ths of a half turn.
    /// </summary>
    public struct XbimPackedNormal
    {
        internal readonly byte U, V;

        public XbimPackedNormal(byte u, byte v)
        {
            U = u;
            V = v;
        }

        internal XbimPackedNormal(XbimVector3D n)
            : this((byte)(Math.Round((Math.Atan2(n.Y, n.X) / (2 * Math.PI) + 1) % 1 * 256) % 256), (byte)Math.Round(Math.Acos(Math.Max(-1, Math.Min(1, n.Z))) / Math.PI * 255))
        {
        }

        public XbimVector3D Normal
        {
            get
            {
                double a = U * Math.PI / 128, b = V * Math.PI / 255;
                return new XbimVector3D(Math.Sin(b) * Math.Cos(a), Math.Sin(b) * Math.Sin(a), Math.Cos(b));
            }
        }
    }

    /// <summary>
    /// An affine transform for row vectors (p' = p * M): the rows M1x, M2x, M3x are the images of the
    /// X, Y and Z axes and the Offset row the translation.
    /// </summary>
    public struct XbimMatrix3D
    {
        public double M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, OffsetX, OffsetY, OffsetZ, M44;

        internal XbimMatrix3D(XbimVector3D x, XbimVector3D y, XbimVector3D z, XbimVector3D offset)
            : this()
        {
            M11 = x.X; M12 = x.Y; M13 = x.Z;
            M21 = y.X; M22 = y.Y; M23 = y.Z;
            M31 = z.X; M32 = z.Y; M33 = z.Z;
            OffsetX = offset.X; OffsetY = offset.Y; OffsetZ = offset.Z;
            M44 = 1;
        }

        internal XbimVector3D Transform(XbimVector3D p, double w = 1) => new XbimVector3D(
            p.X * M11 + p.Y * M21 + p.Z * M31 + w * OffsetX,
            p.X * M12 + p.Y * M22 + p.Z * M32 + w * OffsetY,
            p.X * M13 + p.Y * M23 + p.Z * M33 + w * OffsetZ);

        /// <summary>
        /// This transform, then <paramref name="then"/>.
        /// </summary>
        internal XbimMatrix3D Append(XbimMatrix3D then) => new XbimMatrix3D(
            then.Transform(new XbimVector3D(M11, M12, M13), 0), then.Transform(new XbimVector3D(M21, M22, M23), 0),
            then.Transform(new XbimVector3D(M31, M32, M33), 0), then.Transform(new XbimVector3D(OffsetX, OffsetY, OffsetZ)));

        /// <summary>
        /// The rotation part, which must be orthonormal, as a unit quaternion.
        /// </summary>
        public XbimQuaternion GetRotationQuaternion()
        {
            var trace = M11 + M22 + M33;
            if (trace > 0)
            {
                var s = 2 * Math.Sqrt(trace + 1);
                return new XbimQuaternion { W = s / 4, X = (M23 - M32) / s, Y = (M31 - M13) / s, Z = (M12 - M21) / s };
            }
            if (M11 > M22 && M11 > M33)
            {
                var s = 2 * Math.Sqrt(1 + M11 - M22 - M33);
                return new XbimQuaternion { W = (M23 - M32) / s, X = s / 4, Y = (M21 + M12) / s, Z = (M31 + M13) / s };
            }
            if (M22 > M33)
            {
                var s = 2 * Math.Sqrt(1 + M22 - M11 - M33);
                return new XbimQuaternion { W = (M31 - M13) / s, X = (M21 + M12) / s, Y = s / 4, Z = (M32 + M23) / s };
            }
            var t = 2 * Math.Sqrt(1 + M33 - M11 - M22);
            return new XbimQuaternion { W = (M12 - M21) / t, X = (M31 + M13) / t, Y = (M32 + M23) / t, Z = t / 4 };
        }
    }

    public class XbimShapeGeometry : IXbimShapeGeometryData
    {
        public byte[] ShapeData { get; internal set; }

        internal readonly List<XbimShapeInstance> Instances = new List<XbimShapeInstance>();
    }

    public class XbimShapeInstance
    {
        public short IfcTypeId { get; internal set; }
        public int IfcProductLabel { get; internal set; }

        /// <summary>
        /// From the geometry's coordinates (the product's own) to the model's.
        /// </summary>
        public XbimMatrix3D Transformation { get; internal set; }
    }
}

namespace Xbim.Common.XbimExtensions
{
    public static class BinaryReaderExtensions
    {
        public static XbimPackedNormal ReadPackedNormal(this BinaryReader br) => new XbimPackedNormal(br.ReadByte(), br.ReadByte());
    }
}

namespace Xbim.ModelGeometry.Scene
{
    /// <summary>
    /// One shape geometry, with one instance, per extruded polyline solid of each product's matching
    /// representations.
    /// </summary>
    public class Xbim3DModelContext
    {
        private readonly XbimModel model;
        private readonly string contextType;
        private readonly string identifier;
        private readonly List<XbimShapeGeometry> shapes = new List<XbimShapeGeometry>();

        public Xbim3DModelContext(XbimModel model, string contextType, string requiredContextIdentifier)
        {
            this.model = model;
            this.contextType = contextType;
            identifier = requiredContextIdentifier;
        }

        /// <summary>
        /// Meshes the representations whose identifier is the required one and whose context (when
        /// known) has the context type, both ignoring case. A solid that cannot be meshed is skipped.
        /// </summary>
        public void CreateContext(XbimGeometryType geomStorageType, Action<int, object> progDelegate, bool adjustWCS)
        {
            foreach (var p in model.Instances.OfType<IfcProduct>().Where(p => p.Representation != null))
            {
                foreach (var r in p.Representation.Representations.Where(r => Is(r.RepresentationIdentifier, identifier) && (r.ContextOfItems == null || Is(r.ContextOfItems.ContextType, contextType))))
                {
                    foreach (var solid in r.Items.OfType<IfcExtrudedAreaSolid>())
                    {
                        byte[] mesh;
                        try
                        {
                            mesh = Mesh(solid);
                        }
                        catch (Exception)
                        {
                            mesh = null;
                        }
                        if (mesh != null)
                            shapes.Add(new XbimShapeGeometry { ShapeData = mesh, Instances = { new XbimShapeInstance { IfcTypeId = IfcMetaData.TypeId(p.GetType()), IfcProductLabel = p.EntityLabel, Transformation = Placement(p.ObjectPlacement) } } });
                    }
                }
            }
        }

        public IEnumerable<XbimShapeGeometry> ShapeGeometries() => shapes;

        public IEnumerable<XbimShapeInstance> ShapeInstancesOf(XbimShapeGeometry geometry) => geometry.Instances;

        private static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The mesh in the binary layout the import reads: a version byte, the vertex count, the triangle
        /// count, the vertices as three floats each, the face count, then per face its triangle count, its
        /// packed normal and its vertex indices (1, 2 or 4 bytes wide for up to 255, 65535 or more
        /// vertices). The profile's n corners give 2n vertices shared by the caps (ear-clipped, so
        /// non-convex profiles work) and the n side quads. Null when the profile has fewer than 3 corners.
        /// </summary>
        private static byte[] Mesh(IfcExtrudedAreaSolid solid)
        {
            var profile = new List<XbimVector3D>();
            foreach (var c in solid.SweptArea.OuterCurve.Points)
            {
                var p = new XbimVector3D(c.Coordinates[0], c.Coordinates[1], 0);
                if (profile.Count == 0 || !p.Equals(profile[profile.Count - 1]))
                    profile.Add(p);
            }
            if (profile.Count > 1 && profile[0].Equals(profile[profile.Count - 1]))
                profile.RemoveAt(profile.Count - 1);
            if (profile.Count < 3)
                return null;

            var along = Scale(Unit(Direction(solid.ExtrudedDirection, new XbimVector3D(0, 0, 1))), solid.Depth);
            // Counter-clockwise seen from the extrusion side, so that all faces turn outwards.
            if (profile.Select((p, k) => Cross2(default, p, profile[(k + 1) % profile.Count])).Sum() * along.Z < 0)
                profile.Reverse();
            var n = profile.Count;
            var position = Placement(solid.Position);
            var vertices = profile.Select(p => position.Transform(p)).Concat(profile.Select(p => position.Transform(Add(p, along)))).ToList();

            var cap = Triangulate(profile);
            var faces = new List<int[]> { cap.Reverse().ToArray(), cap.Select(k => k + n).ToArray() };
            for (var k = 0; k < n; k++)
            {
                var j = (k + 1) % n;
                faces.Add(new[] { k, j, j + n, k, j + n, k + n });
            }

            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write((byte)1);
                w.Write(vertices.Count);
                w.Write(faces.Sum(f => f.Length / 3));
                foreach (var v in vertices)
                {
                    w.Write((float)v.X);
                    w.Write((float)v.Y);
                    w.Write((float)v.Z);
                }
                w.Write(faces.Count);
                foreach (var f in faces)
                {
                    w.Write(f.Length / 3);
                    var normal = new XbimPackedNormal(Unit(Cross(Subtract(vertices[f[1]], vertices[f[0]]), Subtract(vertices[f[2]], vertices[f[0]]))));
                    w.Write(normal.U);
                    w.Write(normal.V);
                    foreach (var k in f)
                    {
                        if (vertices.Count <= byte.MaxValue)
                            w.Write((byte)k);
                        else if (vertices.Count <= ushort.MaxValue)
                            w.Write((ushort)k);
                        else
                            w.Write(k);
                    }
                }
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Ear clipping of a counter-clockwise polygon: three indices per triangle. When no ear is
        /// found (degenerate corners) the first corner is clipped anyway.
        /// </summary>
        private static int[] Triangulate(List<XbimVector3D> p)
        {
            var left = Enumerable.Range(0, p.Count).ToList();
            var triangles = new List<int>();
            while (left.Count > 3)
            {
                int n = left.Count, ear = 0;
                for (var k = 0; k < n; k++)
                {
                    int a = left[(k + n - 1) % n], b = left[k], c = left[(k + 1) % n];
                    if (Cross2(p[a], p[b], p[c]) > 0 && !left.Any(j => j != a && j != b && j != c
                        && Cross2(p[a], p[b], p[j]) >= 0 && Cross2(p[b], p[c], p[j]) >= 0 && Cross2(p[c], p[a], p[j]) >= 0))
                    {
                        ear = k;
                        break;
                    }
                }
                triangles.AddRange(new[] { left[(ear + n - 1) % n], left[ear], left[(ear + 1) % n] });
                left.RemoveAt(ear);
            }
            return triangles.Concat(left).ToArray();
        }

        /// <summary>
        /// The placement chain from the product to the model; null is the identity.
        /// </summary>
        private static XbimMatrix3D Placement(IfcLocalPlacement lp) =>
            lp == null ? Placement((IfcAxis2Placement3D)null) : Placement(lp.RelativePlacement).Append(Placement(lp.PlacementRelTo));

        /// <summary>
        /// Axis (default Z) and RefDirection (default X, made square to Axis; when parallel to it, X or
        /// Y is taken instead) give the local axes; Y = Axis x X.
        /// </summary>
        private static XbimMatrix3D Placement(IfcAxis2Placement3D a)
        {
            var z = Unit(Direction(a?.Axis, new XbimVector3D(0, 0, 1)));
            var x = Direction(a?.RefDirection, new XbimVector3D(1, 0, 0));
            x = Subtract(x, Scale(z, Dot(x, z)));
            if (Dot(x, x) < 1e-12)
            {
                x = Math.Abs(z.X) < 0.9 ? new XbimVector3D(1, 0, 0) : new XbimVector3D(0, 1, 0);
                x = Subtract(x, Scale(z, Dot(x, z)));
            }
            x = Unit(x);
            var o = a?.Location?.Coordinates;
            return new XbimMatrix3D(x, Cross(z, x), z, o == null ? default : new XbimVector3D(o[0], o[1], o.Count > 2 ? o[2] : 0));
        }

        private static XbimVector3D Direction(IfcDirection d, XbimVector3D fallback) =>
            d == null ? fallback : new XbimVector3D(d.DirectionRatios[0], d.DirectionRatios[1], d.DirectionRatios.Count > 2 ? d.DirectionRatios[2] : 0);

        private static double Cross2(XbimVector3D a, XbimVector3D b, XbimVector3D c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        private static XbimVector3D Add(XbimVector3D a, XbimVector3D b) => new XbimVector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        private static XbimVector3D Subtract(XbimVector3D a, XbimVector3D b) => new XbimVector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        private static XbimVector3D Scale(XbimVector3D a, double f) => new XbimVector3D(a.X * f, a.Y * f, a.Z * f);

        private static double Dot(XbimVector3D a, XbimVector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        private static XbimVector3D Cross(XbimVector3D a, XbimVector3D b) => new XbimVector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        private static XbimVector3D Unit(XbimVector3D a) => Dot(a, a) < 1e-24 ? a : Scale(a, 1 / Math.Sqrt(Dot(a, a)));
    }
}
