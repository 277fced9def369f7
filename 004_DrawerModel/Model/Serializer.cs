using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CalvaRex.Drawer.Model
{
    /// <summary>
    /// Reads project files: zip archives holding the project as JSON in the entry ProjectEntry.
    /// Objects shared by several elements (sections, connections) are written once with "$id"
    /// and referred to with "$ref"; "$type" names a model class without its namespace.
    /// </summary>
    public static class Serializer
    {
        private const string ProjectEntry = "0.bldg";

        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new ModelTypeBinder()
        };

        /// <summary>
        /// Reads the project and keeps the file locked until Relase.
        /// </summary>
        public static Project Read(string path)
        {
            Project project;
            using (var zip = ZipFile.Read(path))
            {
                var entry = zip[ProjectEntry] ?? throw new InvalidDataException($"{path}: {ProjectEntry} missing");
                using (var reader = new StreamReader(entry.OpenReader()))
                    project = JsonConvert.DeserializeObject<Project>(reader.ReadToEnd(), Settings);
            }
            foreach (var element in project.Elements)
                element.Owner = project;
            FileLocker.Lock(path);
            return project;
        }

        /// <summary>
        /// True for a file in the zip format; older files were not archives.
        /// </summary>
        public static bool IsNewFormat(string path) => ZipFile.IsZipFile(path);

        public static void Relase() => FileLocker.Release();

        private class ModelTypeBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName) =>
                assemblyName == null ? typeof(Project).Assembly.GetType(typeof(Project).Namespace + "." + typeName, true) : base.BindToType(assemblyName, typeName);
        }
    }

    /// <summary>
    /// Keeps the open project file from being written by others.
    /// </summary>
    public static class FileLocker
    {
        private static FileStream lockStream;

        public static void Lock(string path)
        {
            Release();
            lockStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
        }

        public static void Release()
        {
            lockStream?.Dispose();
            lockStream = null;
        }
    }

    public static class ProjectUpdate
    {
        /// <summary>
        /// The oldest catalogue version of the wall connections; int.MaxValue without walls.
        /// </summary>
        public static int GetMinConnectionElementsVersion(Project project) => project.Elements.OfType<Wall>()
            .SelectMany(w => new Connection[] { w.TractionConnection, w.ShearConnection }).Where(c => c != null)
            .Select(c => c.Version).DefaultIfEmpty(int.MaxValue).Min();
    }
}
