using System.IO;
using System.Linq;
using System.Text;
using CalvaRex.Drawer.GuiComponents;
using netDxf;
using Xunit;

namespace Drawer.Tests.GuiComponents
{
    public class DxfWallImportTests
    {
        [Fact]
        public void EntitiesLinesAndPolylineSidesBecomeWallSegments()
        {
            // A block's line, a paper space line, a circle and a line of no length give no wall;
            // the closed polyline gives its closing side too.
            var dxf = string.Join("\n", "0", "SECTION", "2", "BLOCKS", "0", "LINE", "10", "9", "20", "9", "11", "8", "21", "8", "0", "ENDSEC",
                "0", "SECTION", "2", "ENTITIES", "0", "LINE", "8", "0", "10", "0.5", "20", "0", "30", "0", "11", "5", "21", "0", "31", "0",
                "0", "LWPOLYLINE", "90", "3", "70", "1", "10", "0", "20", "0", "10", "4", "20", "0", "42", "0.5", "10", "4", "20", "3",
                "0", "LINE", "67", "1", "10", "0", "20", "0", "11", "420", "21", "0", "0", "CIRCLE", "10", "1", "20", "1", "40", "1", "0", "LINE", "10", "1", "20", "1", "11", "1", "21", "1", "0", "ENDSEC", "0", "EOF");

            var segments = DxfWallImport.Segments(DxfDocument.Load(new MemoryStream(Encoding.ASCII.GetBytes(dxf))));

            Assert.Equal(new[] { "0.5 0 5 0", "0 0 4 0", "4 0 4 3", "4 3 0 0" },
                segments.Select(s => string.Join(" ", s.Start.X, s.Start.Y, s.End.X, s.End.Y).Replace(',', '.')));
        }
    }
}
