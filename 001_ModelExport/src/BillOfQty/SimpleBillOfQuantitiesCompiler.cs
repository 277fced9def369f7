/*
 * Builds a one-sheet bill of quantities spreadsheet with the Open XML SDK. CreateExcelDoc first
 * fills the shared sheetData field through PopolateSheet. That writes a header row, then for each
 * category a bold header row, one outlined row per element sorted by name, and a subtotal row, and
 * at the end a grand-total row. An int passed by ref through the Add methods holds the 1-based
 * sheet row of the last row written, and the SUM and product formulas are built from it. The style
 * index fields point into the CellFormats list built by GenerateStylesheet, which is added to the
 * workbook along with column widths and a merged header cell.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CalvaRex.Drawer.Localization.Properties;

namespace ModelExport.BillOfQty
{
    internal class SimpleBillOfQuantitiesCompiler
    {
        /// <summary>
        /// Each value is a 0-based position in cellFormats1 in GenerateStylesheet, so inserting or
        /// reordering a CellFormat there changes which style these fields select.
        /// </summary>
        uint boldNumberNdx = 8;
        uint numberNdx = 7;
        uint currencyNdx = 6;
        uint boldRightNdx = 5;
        uint footerNdx = 4;
        uint boldNdx = 3;
        uint headerNdx = 2;

        /// <summary>
        /// The Add methods append to this SheetData in output order. Rows and cells get no explicit
        /// RowIndex or CellReference, so a row's sheet number and a cell's column come only from
        /// their position.
        /// </summary>
        SheetData sheetData = new SheetData();

        private void PopolateSheet(IEnumerable<BillOfQtysRow> rows)
        {
            AddHeader();
            // Starts at 1 because AddHeader has already written sheet row 1; after each Add call
            // the counter equals the number of the last row appended.
            var rowNdx = 1;
            foreach (var row in rows)
            {
                AddCategoryHeader(row, ref rowNdx);
                // Holds the category header's own row number; the first element sits on the next
                // row, which is why the footer's SUM adds one to it.
                var firstElementNdx = rowNdx;
                // Elements are sorted by Name before writing, so their row order does not follow
                // the input order.
                foreach (var element in row.Elements.OrderBy(r=>r.Name))
                    AddElementRow(element, ref rowNdx);
                AddCategoryFooter(row, firstElementNdx, ref rowNdx);
            }
            AddFooter(ref rowNdx);
        }

        private void AddHeader()
        {
            var row = new Row();

            // Ten headings fill columns A to J; the empty third entry sits in C, which
            // CreateExcelDoc merges with B so the description heading spans both.
            var headers = new[]
            {
                Strings.BoQSimpleHeaderId,
                Strings.BoQSimpleHeaderDescription,
                string.Empty,
                Strings.BoQSimpleHeaderUOM,
                Strings.BoQSimpleHeaderX,
                Strings.BoQSimpleHeaderY,
                Strings.BoQSimpleHeaderZ,
                Strings.BoQSimpleHeaderQty,
                Strings.BoQSimpleHeaderPricePerUnit,
                Strings.BoQSimpleHeaderTotalPrice
            };
            foreach (var h in headers)
            {
                var c = new Cell()
                {
                    DataType = CellValues.String,
                    CellValue = new CellValue(h),
                    StyleIndex = headerNdx
                };
                row.AppendChild(c);
            }

            sheetData.AppendChild(row);
        }



        /// <summary>
        /// Writes a category's subtotal row right after its last element row. Example: header on
        /// row 1, category header on row 2 (firsElementRowNdx 2), elements on rows 3 to 5 (rowNdx
        /// 5) give SUM(H3:H5) in column H and H6*I6 in column J, both on the footer's own row 6;
        /// rowNdx then becomes 6.
        /// </summary>
        private int AddCategoryFooter(BillOfQtysRow row, int firsElementRowNdx, ref int rowNdx)
        {
            var categoryRow = new Row();
            // Empty cells pad the row so the label lands in column C and the unit of measure in D,
            // in line with the header layout.
            categoryRow.AppendChild(new Cell());
            categoryRow.AppendChild(new Cell());
            categoryRow.AppendChild(new Cell()
            {
                DataType = CellValues.String,
                CellValue = new CellValue(Strings.BoQSimpleSum),
                StyleIndex = boldRightNdx
            });
            categoryRow.AppendChild(new Cell()
            {
                DataType = CellValues.String,
                CellValue = new CellValue(row.Uom),
                StyleIndex = boldNdx
            });
            categoryRow.AppendChild(new Cell());
            categoryRow.AppendChild(new Cell());
            categoryRow.AppendChild(new Cell());
            categoryRow.AppendChild(new Cell()
            {
                CellFormula = new CellFormula($"SUM(H{firsElementRowNdx + 1}:H{rowNdx})"),
                StyleIndex = boldNumberNdx,
            });
            // Column I, the price per unit, is written as the number 0 in the currency style;
            // column J multiplies it by the quantity subtotal in H.
            categoryRow.AppendChild(new Cell()
            {
                DataType = CellValues.Number,
                CellValue = new CellValue("0"),
                StyleIndex = currencyNdx,
            });
            // rowNdx has not been incremented yet, so rowNdx + 1 is the row being built here.
            categoryRow.AppendChild(new Cell()
            {
                CellFormula = new CellFormula($"H{rowNdx + 1}*I{rowNdx + 1}"),
                StyleIndex = currencyNdx,
            });
            // The formulas above had to use the value before this increment; the counter now
            // matches this footer row for the next category.
            rowNdx++;
            sheetData.AppendChild(categoryRow);
            return rowNdx;
        }

        /// <summary>
        /// Puts the category id in column A as a number and the description in column B, both bold,
        /// and moves the counter onto this row.
        /// </summary>
        private void AddCategoryHeader(BillOfQtysRow row, ref int rowNdx)
        {
            var categoryRow = new Row();
            categoryRow.AppendChild(new Cell()
            {
                DataType = CellValues.Number,
                CellValue = new CellValue(row.Id.ToString()),
                StyleIndex = boldNdx
            });
            categoryRow.AppendChild(new Cell()
            {
                DataType = CellValues.String,
                CellValue = new CellValue(row.Description),
                StyleIndex = boldNdx
            });
            rowNdx++;
            sheetData.AppendChild(categoryRow);
        }

        private void AddElementRow(BillOfQtysElement element, ref int rowNdx)
        {
            var elementRow = new Row();
            // Sets outlineLevel 1 as a raw attribute so element rows can be grouped and collapsed
            // under their category.
            elementRow.SetAttribute(new OpenXmlAttribute("outlineLevel", string.Empty, "1"));
            elementRow.AppendChild(new Cell());
            elementRow.AppendChild(new Cell());
            elementRow.AppendChild(new Cell()
            {
                DataType = CellValues.String,
                CellValue = new CellValue(element.Name)
            });
            elementRow.AppendChild(new Cell());
            elementRow.AppendChild(new Cell()
            {
                DataType = CellValues.Number,
                StyleIndex = numberNdx,
                CellValue = (new CellValue(element.X?.ToString("F2", CultureInfo.InvariantCulture)))
            });
            elementRow.AppendChild(new Cell()
            {
                DataType = CellValues.Number,
                StyleIndex = numberNdx,
                CellValue = (new CellValue(element.Y?.ToString("F2", CultureInfo.InvariantCulture)))
            });
            elementRow.AppendChild(new Cell()
            {
                DataType = CellValues.Number,
                StyleIndex = numberNdx,
                CellValue = (new CellValue(element.Z?.ToString("F2", CultureInfo.InvariantCulture)))
            });
            elementRow.AppendChild(new Cell()
            {
                DataType = CellValues.Number,
                StyleIndex = numberNdx,
                CellValue = new CellValue(element.Qty.ToString("F2", CultureInfo.InvariantCulture))
            });


            sheetData.AppendChild(elementRow);
            rowNdx++;
        }

        /// <summary>
        /// Appends a blank spacer row and then the grand-total row. Continuing the example with one
        /// category ending on row 6, the spacer is row 7 (rowNdx 7), the total row is row 8 and its
        /// formula is SUM(J2:J6). Within that range only category footers have a J cell, so the sum
        /// adds their totals.
        /// </summary>
        private void AddFooter(ref int rowNdx)
        {
            sheetData.AppendChild(new Row());
            rowNdx++;

            var lastRow = new Row();
            lastRow.AppendChild(new Cell());
            lastRow.AppendChild(new Cell());
            lastRow.AppendChild(new Cell());
            lastRow.AppendChild(new Cell());
            lastRow.AppendChild(new Cell());
            lastRow.AppendChild(new Cell());
            lastRow.AppendChild(new Cell());
            lastRow.AppendChild(new Cell());
            lastRow.AppendChild(new Cell()
            {
                DataType = CellValues.String,
                CellValue = new CellValue(Strings.BoQSimpleSum),
                StyleIndex = footerNdx
            });
            lastRow.AppendChild(new Cell()
            {
                CellFormula = new CellFormula($"SUM(J2:J{rowNdx - 1})"),
                StyleIndex = currencyNdx,
            });
            sheetData.AppendChild(lastRow);
        }

        /// <summary>
        /// The caller must have set workbookPart.Workbook already, since the Sheets element is
        /// appended to it. Rows are generated first because the worksheet is built around the
        /// filled sheetData.
        /// </summary>
        public void CreateExcelDoc(WorkbookPart workbookPart, IEnumerable<BillOfQtysRow> rows)
        {
            PopolateSheet(rows);

            WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            var mergecells = new MergeCells();
            mergecells.Append(new MergeCell()
            {
                Reference = new StringValue("B1:C1")
            });
            // Columns, sheet data and merge cells are passed in the order the worksheet schema
            // requires for these children.
            worksheetPart.Worksheet = new Worksheet(CreateColumns(), sheetData, mergecells);

            var sheets = workbookPart.Workbook.AppendChild(new Sheets());
            // Links the sheet to the worksheet part by its relationship id; SheetId 1 because this
            // is the only sheet written here.
            var sheet = new Sheet()
            {
                Id = workbookPart.GetIdOfPart(worksheetPart),
                SheetId = 1,
                Name = Strings.BoqSimpleViewName
            };
            sheets.Append(sheet);

            // The StyleIndex values on the cells resolve only against this stylesheet, which is
            // saved on its own before the workbook.
            var stylePart = workbookPart.AddNewPart<WorkbookStylesPart>();
            stylePart.Stylesheet = GenerateStylesheet();
            stylePart.Stylesheet.Save();

            workbookPart.Workbook.Save();
        }

        /// <summary>
        /// Column C, which holds element names, is the widest; A, B and D are narrow, and E to J
        /// (dimensions, quantity, price and total) share a width of 12.
        /// </summary>
        private static Columns CreateColumns()
        {
            Columns columns = new Columns();
            columns.Append(
                   new Column()
                   {
                       Min = 1,
                       Max = 2,
                       Width = 5,
                       CustomWidth = true,
                   });
            columns.Append(
                   new Column()
                   {
                       Min = 3,
                       Max = 3,
                       Width = 65,
                       CustomWidth = true,
                   });
            columns.Append(
                   new Column()
                   {
                       Min = 4,
                       Max = 4,
                       Width = 5,
                       CustomWidth = true,
                   });
            columns.Append(
                   new Column()
                   {
                       Min = 5,
                       Max = 10,
                       Width = 12,
                       CustomWidth = true,
                   }); return columns;
        }

        // Generates content of stylesPart1.
        private Stylesheet GenerateStylesheet()
        {
            var fonts1 = new Fonts(
                new Font( // Index 0 - default
                    new FontSize()
                    {
                        Val = 10D
                    }),
                new Font( // Index 1 - header
                    new FontSize()
                    {
                        Val = 10D
                    },
                    new Bold(),
                    new Color()
                    {
                        Rgb = "FFFFFF"
                    }),
                new Font(// Index 2 - row subtotal
                    new FontSize()
                    {
                        Val = 10D
                    },
                    new Bold())

            );
            // The first two fills are the None and Gray125 patterns that spreadsheet applications
            // expect at indices 0 and 1, so the header's solid fill starts at index 2.
            var fills1 = new Fills(
                new Fill(// Index 0 - default
                    new PatternFill()
                    {
                        PatternType = PatternValues.None
                    }),
                new Fill(// Index 1 - default
                    new PatternFill()
                    {
                        PatternType = PatternValues.Gray125
                    }),
                new Fill(// Index 2 - header
                    new PatternFill(
                        new ForegroundColor { Rgb = new HexBinaryValue() { Value = "66666666" } })
                    {
                        // A solid pattern paints the ForegroundColor as the cell background.
                        PatternType = PatternValues.Solid
                    })
            );
            var borders1 = new Borders(
                new Border(),// Index 0 - Without border
                new Border(// Index 1 - Left and right border
                    new LeftBorder(new Color() { Auto = true })
                    { Style = BorderStyleValues.Thin },
                    new RightBorder(new Color() { Auto = true })
                    { Style = BorderStyleValues.Thin },
                    new DiagonalBorder()
                ),
                new Border(// Index 2 - Footer border
                    new TopBorder(new Color() { Auto = true })
                    { Style = BorderStyleValues.Thin })
            );

            // Custom format ids start at 164 because lower ids are reserved for built-in formats.
            // 165 adds a euro sign, and 165 and 166 both show thousands separators and two
            // decimals.
            var numbertFormats = new NumberingFormats(
                    new NumberingFormat()
                    {
                        NumberFormatId = 164,
                        FormatCode = "@"
                    },
                    new NumberingFormat()
                    {
                        NumberFormatId = 165,
                        FormatCode = "€#,##0.00"
                    },
                    new NumberingFormat()
                    {
                        NumberFormatId = 166,
                        FormatCode = "#,##0.00"
                    }
                );

            // Positions in this list are the StyleIndex values held in the fields at the top of
            // the class; index 0 has to remain the plain default used by cells with no style
            // index.
            var cellFormats1 = new CellFormats(
                // Index 0 - The default cell style.  If a cell does not have a style index applied it will use this style combination instead
                new CellFormat(),
                // Index 1 - default formatting
                new CellFormat
                {
                    FontId = 0,
                    FillId = 0,
                },
                // Index 2 - header
                new CellFormat
                {
                    FontId = 1,
                    FillId = 2,
                },
                // Index 3 - bold
                new CellFormat
                {
                    FontId = 2,
                },
                // Index 4 - footer, with border
                new CellFormat
                {
                    FontId = 2,
                    NumberFormatId = 166,
                    BorderId = 2,
                },
                // Index 5 - bold, right aligned
                new CellFormat
                {
                    FontId = 2,
                    Alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Right, Vertical = VerticalAlignmentValues.Center }
                }, // Index 6 - currency format
                new CellFormat
                {
                    FontId = 2,
                    NumberFormatId = 165,
                    ApplyNumberFormat = true
                },
                // Index 7  - plain, number formatted
                new CellFormat
                {
                    FontId = 0,
                    NumberFormatId = 166
                },
                // Index 8  - bold, number formatted
                new CellFormat
                {
                    FontId = 2,
                    NumberFormatId = 166
                }
            );

            // Numbering formats, fonts, fills, borders and cell formats are passed in the sequence
            // the stylesheet schema requires.
            Stylesheet stylesheet = new Stylesheet(numbertFormats, fonts1, fills1, borders1, cellFormats1);
            return stylesheet;
        }
    }
}
