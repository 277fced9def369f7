// Stand-in for netDxf (no registry serves it): reads the model space LINE and LWPOLYLINE entities of
// an ASCII DXF file's ENTITIES section (code 67 = 1 marks paper space); everything else is skipped.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using netDxf.Entities;

namespace netDxf
{
    public partial class DxfDocument
    {
        public IEnumerable<Line> Lines => Entities.OfType<Line>();

        public static DxfDocument Load(string file)
        {
            using (var stream = File.OpenRead(file))
                return Load(stream);
        }

        /// <summary>
        /// Reads the group code / value pairs; each entity runs from its code 0 to the next one.
        /// </summary>
        public static DxfDocument Load(Stream stream)
        {
            var pairs = new List<KeyValuePair<int, string>>();
            var reader = new StreamReader(stream);
            for (string code; (code = reader.ReadLine()) != null;)
                if (code.Trim().Length > 0)
                    pairs.Add(new KeyValuePair<int, string>(int.Parse(code.Trim(), CultureInfo.InvariantCulture), reader.ReadLine()?.Trim()));

            var document = new DxfDocument();
            string section = null;
            for (int i = 0, end; i < pairs.Count; i = end)
            {
                for (end = i + 1; end < pairs.Count && pairs[end].Key != 0; end++)
                {
                }
                var data = pairs.GetRange(i + 1, end - i - 1);
                var model = section == "ENTITIES" && !data.Any(p => p.Key == 67 && p.Value == "1");
                // Only LINE and LWPOLYLINE are kept here, while netDxf's Load also reads the other
                // entity types, and binary DXF, which this line-by-line text parser cannot read.
                switch (pairs[i].Value)
                {
                    case "SECTION":
                        section = data.FirstOrDefault(p => p.Key == 2).Value;
                        break;
                    case "ENDSEC":
                        section = null;
                        break;
                    case "LINE" when model:
                        double Get(int c) => data.Where(p => p.Key == c).Select(Number).FirstOrDefault();
                        document.AddEntity(new Line(new Vector3(Get(10), Get(20), Get(30)), new Vector3(Get(11), Get(21), Get(31))));
                        break;
                    case "LWPOLYLINE" when model:
                        var vertexes = new List<double[]>();
                        foreach (var p in data)
                        {
                            if (p.Key == 10)
                                vertexes.Add(new[] { Number(p), 0, 0 });
                            else if (vertexes.Count > 0 && (p.Key == 20 || p.Key == 42))
                                vertexes.Last()[p.Key == 20 ? 1 : 2] = Number(p);
                        }
                        var flags = data.Where(p => p.Key == 70).Select(p => (int)Number(p)).FirstOrDefault();
                        document.AddEntity(new LwPolyline(vertexes.Select(v => new LwPolylineVertex(v[0], v[1], v[2])), (flags & 1) != 0));
                        break;
                }
            }
            return document;
        }

        private static double Number(KeyValuePair<int, string> pair) => double.Parse(pair.Value, CultureInfo.InvariantCulture);
    }
}

namespace netDxf.Entities
{
    public class Line : EntityObject
    {
        public Line(Vector3 startPoint, Vector3 endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        /// <summary>
        /// Both points are read-only here, while netDxf's Line lets StartPoint and EndPoint be set.
        /// </summary>
        public Vector3 StartPoint { get; }
        public Vector3 EndPoint { get; }
    }
}
