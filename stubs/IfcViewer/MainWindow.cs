// Stand-in for the IFC viewer the View tab starts (no registry serves one): a window showing the
// meshes of the IFC file named on the command line, read through the Xbim stand-in.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Xbim.Common.Geometry;
using Xbim.Common.XbimExtensions;
using Xbim.IO;
using Xbim.ModelGeometry.Scene;
using XbimGeometry.Interfaces;

namespace IfcViewer
{
    public class App : Application
    {
        [STAThread]
        public static void Main(string[] args) => new App().Run(new MainWindow(args.Length > 0 ? args[0] : null));
    }

    public class MainWindow : Window
    {
        public MainWindow(string path)
        {
            Title = Path.GetFileName(path);
            Width = 800;
            Height = 600;
            var scene = new Model3DGroup { Children = { new AmbientLight(Color.FromRgb(96, 96, 96)), new DirectionalLight(Colors.White, new Vector3D(1, 1.5, -2)) } };
            var material = new DiffuseMaterial(Brushes.BurlyWood);
            var model = new XbimModel();
            if (path != null && model.CreateFrom(path, null, null, true, false))
            {
                var context = new Xbim3DModelContext(model, "model", "body");
                context.CreateContext(XbimGeometryType.PolyhedronBinary, null, false);
                foreach (var geometry in context.ShapeGeometries())
                    foreach (var instance in context.ShapeInstancesOf(geometry))
                        scene.Children.Add(new GeometryModel3D(ReadMesh(geometry.ShapeData, instance.Transformation), material) { BackMaterial = material });
            }

            // Seen from the south-west and above, so far that the sphere around the bounding box fits
            // in 30 degrees, within both the width (45) and the height (34) of the 4:3 view.
            var camera = new PerspectiveCamera { FieldOfView = 45, UpDirection = new Vector3D(0, 0, 1) };
            var bounds = scene.Bounds;
            if (!bounds.IsEmpty)
            {
                var size = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ);
                var look = new Vector3D(1, 2, -1.2);
                look *= size.Length / 2 / Math.Sin(Math.PI / 12) / look.Length;
                camera.Position = bounds.Location + size / 2 - look;
                camera.LookDirection = look;
            }
            Content = new Viewport3D { Camera = camera, Children = { new ModelVisual3D { Content = scene } } };
        }

        /// <summary>
        /// The binary polyhedron the import reads: a version byte, the vertex and triangle counts,
        /// the vertices as three floats, the face count, then per face its triangle count n with one
        /// packed normal and 3n indices (n &gt; 0) or n triangles of index and normal pairs (n &lt; 0);
        /// indices are 1, 2 or 4 bytes wide for up to 255, 65535 or more vertices.
        /// </summary>
        private static MeshGeometry3D ReadMesh(byte[] data, XbimMatrix3D t)
        {
            var matrix = new Matrix3D(t.M11, t.M12, t.M13, t.M14, t.M21, t.M22, t.M23, t.M24, t.M31, t.M32, t.M33, t.M34, t.OffsetX, t.OffsetY, t.OffsetZ, t.M44);
            var mesh = new MeshGeometry3D();
            using (var br = new BinaryReader(new MemoryStream(data)))
            {
                br.ReadByte();
                var count = br.ReadInt32();
                br.ReadInt32();
                for (var i = 0; i < count; i++)
                    mesh.Positions.Add(matrix.Transform(new Point3D(br.ReadSingle(), br.ReadSingle(), br.ReadSingle())));
                Func<int> index = () => count <= byte.MaxValue ? br.ReadByte() : count <= ushort.MaxValue ? br.ReadUInt16() : (int)br.ReadUInt32();
                for (var faces = br.ReadInt32(); faces > 0; faces--)
                {
                    var n = br.ReadInt32();
                    if (n > 0)
                        br.ReadPackedNormal();
                    for (var k = 0; k < 3 * Math.Abs(n); k++)
                    {
                        mesh.TriangleIndices.Add(index());
                        if (n < 0)
                            br.ReadPackedNormal();
                    }
                }
            }
            return mesh;
        }
    }
}
