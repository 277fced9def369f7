/*
 * Writes the simple and complex bills of quantities into an in-memory workbook with the Open XML
 * SDK, reopens it read-only and checks the sheet names and the cells of the last sheet. Rows
 * supplies a walls category whose two elements are added out of name order, and an anchors
 * category with one element. The assertions show elements sorted by name, a subtotal row after
 * each category, a blank row, and a grand-total formula at the end.
 */
using System.IO;
using System.Linq;
using CalvaRex.Drawer.Localization.Properties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ModelExport.BillOfQty;
using Xunit;

namespace Drawer.Tests.BillOfQty
{
    public class BillOfQuantitiesCompilerTests
    {
        private static BillOfQtysRow[] Rows()
        {
            var walls = new BillOfQtysRow { Id = 1, Description = "Walls", Uom = "m2", Code = "W1", Producer = "Mill", RowType = RowType.Wall };
            walls.Elements.Add(new BillOfQtysElement { Name = "Wall 2", X = 4, Y = 0.1, Z = 3, Qty = 12 });
            walls.Elements.Add(new BillOfQtysElement { Name = "Wall 1", X = 2.5, Qty = 7.5 });
            var anchors = new BillOfQtysRow { Id = 2, Description = "Anchors", Uom = "pcs", RowType = RowType.Anchors };
            anchors.Elements.Add(new BillOfQtysElement { Name = "Hold-down", Qty = 4 });
            return new[] { walls, anchors };
        }

        /// <summary>
        /// Returns each row of the last sheet as strings, preferring a cell's formula text over its
        /// value, so formula cells read like "SUM(H3:H4)" and cells with neither read as "".
        /// </summary>
        private static string[][] Write(bool simple, bool complex, out string[] sheetNames)
        {
            var stream = new MemoryStream();
            // The document must be disposed before reading, so that its parts are written into the
            // stream.
            using (var document = SpreadsheetDocument.Create(stream, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                if (simple)
                    new SimpleBillOfQuantitiesCompiler().CreateExcelDoc(workbookPart, Rows());
                if (complex)
                    new ComplexBillOfQuantitiesCompiler().CreateExcelDoc(workbookPart, Rows());
            }
            // Rewinds to the start of the stream so Open reads the package just written.
            stream.Position = 0;
            using (var document = SpreadsheetDocument.Open(stream, false))
            {
                var workbookPart = document.WorkbookPart;
                var sheets = workbookPart.Workbook.Descendants<Sheet>().ToArray();
                sheetNames = sheets.Select(s => s.Name.Value).ToArray();
                // Both compilers must add their sheets to a single Sheets element and leave a
                // styles part.
                Assert.Single(workbookPart.Workbook.Descendants<Sheets>());
                Assert.NotNull(workbookPart.WorkbookStylesPart);
                // Only the last sheet is read, which is the complex one when both compilers write.
                var worksheet = ((WorksheetPart)workbookPart.GetPartById(sheets.Last().Id)).Worksheet;
                return worksheet.Descendants<Row>()
                    .Select(r => r.Elements<Cell>().Select(c => c.CellFormula?.Text ?? c.CellValue?.Text ?? "").ToArray())
                    .ToArray();
            }
        }

        [Fact]
        public void SimpleBillListsEachCategoryWithItsElementsAndSums()
        {
            var rows = Write(true, false, out var sheets);
            Assert.Equal(new[] { Strings.BoqSimpleViewName }, sheets);
            Assert.Equal(Strings.BoQSimpleHeaderId, rows[0][0]);
            Assert.Equal(new[] { "1", "Walls" }, rows[1]);
            // Wall 1 comes before Wall 2 although it was added second; X is written with two
            // decimals, and the unset Y and Z give empty cells.
            Assert.Equal(new[] { "", "", "Wall 1", "", "2.50", "", "", "7.50" }, rows[2]);
            Assert.Equal("Wall 2", rows[3][2]);
            Assert.Equal(new[] { "SUM(H3:H4)", "0", "H5*I5" }, rows[4].Skip(7));
            Assert.Equal("m2", rows[4][3]);
            Assert.Equal(new[] { "2", "Anchors" }, rows[5]);
            // The anchors header is sheet row 6 and its single element is row 7, so the subtotal
            // in row 8 sums H7:H7.
            Assert.Equal("SUM(H7:H7)", rows[7][7]);
            // An empty row separates the categories from the grand total, which sums column J from
            // row 2 to row 8.
            Assert.Empty(rows[8]);
            Assert.Equal("SUM(J2:J8)", rows[9].Last());
        }

        [Fact]
        public void ComplexBillAddsProducerAndCodeColumns()
        {
            var rows = Write(false, true, out var sheets);
            Assert.Equal(new[] { Strings.BoqDetailedViewName }, sheets);
            Assert.Equal(Strings.CatalogProducer, rows[0][1]);
            Assert.Equal(new[] { "1", "Mill", "W1", "Walls" }, rows[1]);
            // The producer and code columns come before the description, shifting every later
            // column right by two: H becomes J and J becomes L.
            Assert.Equal(new[] { "", "", "", "", "Wall 1", "", "2.50", "", "", "7.50" }, rows[2]);
            Assert.Equal("SUM(J3:J4)", rows[4][9]);
            Assert.Equal("SUM(L2:L8)", rows[9].Last());
        }

        [Fact]
        public void BothBillsShareOneWorkbook()
        {
            Write(true, true, out var sheets);
            Assert.Equal(new[] { Strings.BoqSimpleViewName, Strings.BoqDetailedViewName }, sheets);
        }
    }
}
