/*
 * Builds one detailed bill-of-quantities worksheet in an Open XML spreadsheet: a header row, then
 * for each category a bold title row, one outlined row per element and a footer row whose formulas
 * total quantity and price, and finally a grand-total row. CreateExcelDoc is the entry point; it
 * first fills the shared sheetData field through PopolateSheet, and only then wraps that data in a
 * new worksheet part with column widths and a merged header cell, registers the sheet and adds a
 * stylesheet if the workbook has none. Rows and cells carry no explicit references, so their
 * position comes only from the order in which they are appended. The rowNdx counter, passed by
 * ref, mirrors that position so the formulas can name real row numbers. The uint fields are
 * indexes into the CellFormats list built by GenerateStylesheet.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using CalvaRex.Drawer.Localization.Properties;

namespace ModelExport.BillOfQty
{
    class ComplexBillOfQuantitiesCompiler
    {
        /// <summary>
        /// Style indexes into GenerateStylesheet's CellFormats list: 8 is bold with the two-decimal
        /// format 166, 7 is the same format in the default font, and 6 is bold with the currency
        /// format 165.
        /// </summary>
        private uint boldNumberNdx = 8;
        private uint numberNdx = 7;
        private uint currencyNdx = 6;
        /// <summary>
        /// 5 is bold text centred horizontally, 4 is bold with format 166 and a thin top border, 3
        /// is plain bold, and 2 is the header's bold white font on solid fill 2.
        /// </summary>
        private uint boldRightNdx = 5;
        private uint footerNdx = 4;
        private uint boldNdx = 3;
        private uint headerNdx = 2;
        /// <summary>
        /// Collects every row in append order; CreateExcelDoc attaches this element to the new
        /// worksheet, so it must be filled first.
        /// </summary>
        private SheetData sheetData = new SheetData();
        
        private void PopolateSheet(IEnumerable<BillOfQtysRow> rows)
        {
            AddHeader();

            // The header takes row 1, so rowNdx starts at 1 and always holds the number of the
            // last row appended.
            int rowNdx = 1;

            foreach (var row in rows)
            {
                AddCategoryHeader(row, ref rowNdx);

                // This is the category title row's number; the first element row is one higher,
                // which AddCategoryFooter accounts for.
                int firstElementRowNdx = rowNdx;

                // Within a category, element rows appear sorted by Name rather than in source
                // order.
                foreach (var element in row.Elements.OrderBy(r => r.Name))
                {
                    AddElementRow(element, ref rowNdx);
                }

                //last row with sum formulas
                AddCategoryFooter(row, firstElementRowNdx, ref rowNdx);
            }

            //final line
            AddFooter(ref rowNdx);
        }

        /// <summary>
        /// Writes twelve titles for columns A to L; the empty string keeps E in place so that
        /// CreateExcelDoc can merge D1:E1 under the description title.
        /// </summary>
        private void AddHeader()
        {
            Row headerRow = new Row();

            foreach (string s in
            new[]
                {
                    Strings.BoQSimpleHeaderId, 
                    Strings.CatalogProducer, 
                    Strings.CatalogCode, 
                    Strings.BoQSimpleHeaderDescription, 
                    string.Empty, 
                    Strings.BoQSimpleHeaderUOM, 
                    Strings.BoQSimpleHeaderX, 
                    Strings.BoQSimpleHeaderY, 
                    Strings.BoQSimpleHeaderZ, 
                    Strings.BoQSimpleHeaderQty, 
                    Strings.BoQSimpleHeaderPricePerUnit, 
                    Strings.BoQSimpleHeaderTotalPrice                   
                })
            {
                var cell = new Cell()
                               {
                                   DataType = CellValues.String,
                                   CellValue = new CellValue(s),
                                   StyleIndex = headerNdx,
                               };

                headerRow.AppendChild(cell);
            }

            sheetData.AppendChild(headerRow);
        }

        private int AddCategoryFooter(BillOfQtysRow row, int firsElementRowNdx, ref int rowNdx)
        {
            Row categoryRow = new Row();
            // Cells have no column references, so four empty cells push the label into column E.
            categoryRow.AppendChild(
                new Cell());
            categoryRow.AppendChild(
                new Cell());
            categoryRow.AppendChild(
                new Cell());
            categoryRow.AppendChild(
                new Cell());
            categoryRow.AppendChild(
                new Cell
                    {
                        DataType = CellValues.String,
                        CellValue = new CellValue(Strings.BoQSimpleSum),
                        StyleIndex = boldRightNdx,
                    });
            // The category's unit of measure goes in column F, under the UOM title.
            categoryRow.AppendChild(
                new Cell()
                    {
                        DataType = CellValues.String,
                        CellValue = new CellValue(row.Uom),
                        StyleIndex = boldNdx,
                    });
            categoryRow.AppendChild(
                new Cell());
            categoryRow.AppendChild(
                new Cell());
            categoryRow.AppendChild(
                new Cell());
            // Column J sums the element quantities: with the title in row 2 and elements in rows 3
            // to 5, firsElementRowNdx is 2 and rowNdx is 5, giving SUM(J3:J5).
            categoryRow.AppendChild(
                new Cell()
                    {
                        CellFormula =
                            new CellFormula(
                            string.Format(
                                "SUM(J{0}:J{1})", firsElementRowNdx + 1, rowNdx)),
                        StyleIndex = boldNumberNdx,
                    });
            // Column K holds the price per unit as a literal 0 in currency style, so the row total
            // starts at zero.
            categoryRow.AppendChild(
                new Cell()
                    {
                        DataType = CellValues.Number,
                        CellValue = new CellValue(
                        "0"),
                        StyleIndex = currencyNdx,
                    });
            // rowNdx has not been incremented yet, so rowNdx + 1 is this footer's own row; in the
            // example above that gives J6*K6 in column L.
            categoryRow.AppendChild(
                new Cell
                    {
                        CellFormula =
                            new CellFormula(
                            string.Format(
                                "J{0}*K{0}", rowNdx + 1)),
                        StyleIndex = currencyNdx,
                    });

            // The counter now matches the footer's row. The returned value equals what rowNdx
            // already holds.
            ++rowNdx;
            sheetData.AppendChild(
                categoryRow);
            return rowNdx;
        }

        /// <summary>
        /// Fills only columns A to D with the category's id, producer, code and description in
        /// bold; the remaining columns stay empty.
        /// </summary>
        private void AddCategoryHeader(BillOfQtysRow row, ref int rowNdx)
        {
            Row categoryRow = new Row();
            // The id is written as a Number cell, so its text must parse as a number.
            categoryRow.AppendChild(
                new Cell
                    {
                        DataType = CellValues.Number,
                        CellValue = new CellValue(
                        row.Id.ToString()),
                        StyleIndex = boldNdx,
                    });
            categoryRow.AppendChild(
                new Cell
                    {
                        DataType = CellValues.String,
                        CellValue = new CellValue(row.Producer),
                        StyleIndex = boldNdx,
                    });
            categoryRow.AppendChild(
                new Cell
                    {
                        DataType = CellValues.String,
                        CellValue = new CellValue(
                        row.Code),
                        StyleIndex = boldNdx,
                    });
            categoryRow.AppendChild(
                new Cell
                    {
                        DataType = CellValues.String,
                        CellValue = new CellValue(
                        row.Description),
                        StyleIndex = boldNdx,
                    });
            ++rowNdx;
            sheetData.AppendChild(
                categoryRow);
        }

        /// <summary>
        /// Writes columns A to J only; the element rows have no price or total cells, so the
        /// L-column sums skip them.
        /// </summary>
        private void AddElementRow(BillOfQtysElement element, ref int rowNdx)
        {
            Row elementRow = new Row();
            // An outline level of 1 groups the element rows under their category so Excel can
            // collapse them. It is set as a raw attribute with no namespace.
            elementRow.SetAttribute(
                new OpenXmlAttribute("outlineLevel", string.Empty, "1"));
            // Four empty cells pad columns A to D so the element name lands in column E.
            elementRow.AppendChild(
                new Cell());
            elementRow.AppendChild(
                new Cell());
            elementRow.AppendChild(
                new Cell());
            elementRow.AppendChild(
                new Cell());
            elementRow.AppendChild(
                new Cell()
                    {
                        DataType = CellValues.String,
                        CellValue = new CellValue(
                        element.Name),
                    });
            elementRow.AppendChild(
                new Cell());
            elementRow.AppendChild(
                new Cell
                    {
                        DataType = CellValues.Number,
                        StyleIndex = numberNdx,
                        CellValue = new CellValue(element.X.HasValue ? element.X.Value.ToString(
                            "F2", System.Globalization.CultureInfo.InvariantCulture) : null),
                    });
            elementRow.AppendChild(
                new Cell
                    {
                        DataType = CellValues.Number,
                        StyleIndex = numberNdx,
                        CellValue = new CellValue(element.Y.HasValue  ? element.Y.Value.ToString("F2",System.Globalization.CultureInfo.InvariantCulture):null),
                    });
            elementRow.AppendChild(
                new Cell
                    {
                        DataType = CellValues.Number,
                        StyleIndex = numberNdx,
                       CellValue = new CellValue(element.Z.HasValue  ? element.Z.Value.ToString("F2",System.Globalization.CultureInfo.InvariantCulture):null),
                    });
            // The quantity in column J is always written, and the category footer's SUM reads it.
            elementRow.AppendChild(
                new Cell
                    {
                        DataType = CellValues.Number,
                        StyleIndex = numberNdx,
                        CellValue = new CellValue(
                        element.Qty.ToString("F2",System.Globalization.CultureInfo.InvariantCulture)),
                    });

            // The row is appended before the counter is incremented, so rowNdx ends up equal to
            // this row's number.
            sheetData.AppendChild(
                elementRow);
            ++rowNdx;
        }

        /// <summary>
        /// Adds a blank spacer row and then a grand-total row that sums column L over every
        /// category footer.
        /// </summary>
        private void AddFooter(ref int rowNdx)
        {
            sheetData.AppendChild(
                new Row());
            // The counter now points at the spacer row, and the final row is not counted.
            ++rowNdx;
            var lastRow = new Row();
            // Ten empty cells pad columns A to J so that the label falls in K and the sum in L.
            lastRow.AppendChild(
                new Cell());
            lastRow.AppendChild(
                new Cell());
            lastRow.AppendChild(
                new Cell());
            lastRow.AppendChild(
                new Cell());
            lastRow.AppendChild(
                new Cell());
            lastRow.AppendChild(
                new Cell());
            lastRow.AppendChild(
                new Cell());
            lastRow.AppendChild(
                new Cell());
            lastRow.AppendChild(
                new Cell());
            lastRow.AppendChild(
                new Cell());
            lastRow.AppendChild(
                new Cell
                    {
                        DataType = CellValues.String,
                        CellValue = new CellValue(
                        Strings.BoQSimpleSum),
                        StyleIndex = footerNdx,
                    });
            // rowNdx - 1 is the last category footer: after a footer in row 6, the spacer is row 7
            // and this gives SUM(L2:L6). Only footer rows have L cells, so the result is the sum
            // of the category totals.
            lastRow.AppendChild(
                new Cell
                    {
                        CellFormula =
                            new CellFormula(
                            string.Format(
                                "SUM(L2:L{0})", rowNdx - 1)),
                        StyleIndex = currencyNdx,
                    });
            sheetData.AppendChild(
                lastRow);
        }

        /// <summary>
        /// Adds the detailed sheet to an existing workbook part, whose Workbook must already be
        /// set. Rows are built first, then the worksheet, the sheet entry and, if missing, the
        /// styles.
        /// </summary>
        public void CreateExcelDoc(WorkbookPart workbookPart, IEnumerable<BillOfQtysRow> extendedRows)
        {
            // Must run before the Worksheet is built, because that constructor attaches sheetData
            // as it stands at that point.
            PopolateSheet(
                extendedRows);
            WorksheetPart worksheetPart =
                workbookPart.AddNewPart<WorksheetPart>();
            // Merging D1:E1 lets the description title span the wide description column and the
            // element-name column.
            MergeCells mergeCells = new MergeCells();
            mergeCells.Append(new MergeCell()
            {
                Reference = new StringValue("D1:E1")
            });
            // Children are passed in the schema's required order: column definitions, then sheet
            // data, then merge cells.
            worksheetPart.Worksheet = new Worksheet(
                CreateColumns(), sheetData, mergeCells);

            // An existing Sheets list is reused, so this sheet is appended after any sheets the
            // workbook already has.
            Sheets sheets =
                workbookPart.Workbook.Sheets ??
                        workbookPart.Workbook.AppendChild(
                            new Sheets());

            // Id is the relationship id that links the entry to its worksheet part. SheetId is
            // fixed at 2 and must not repeat among the workbook's sheets.
            Sheet sheet1 = new Sheet()
                               {
                                   Id =
                                       workbookPart.GetIdOfPart(
                                           worksheetPart),
                                   SheetId = 2,
                                   Name = Strings.BoqDetailedViewName,
                               };


            sheets.Append(
                sheet1);

            // A stylesheet is created only when none exists. If one is already present, the index
            // fields point into that stylesheet's cell formats instead.
            if (workbookPart.WorkbookStylesPart == null)
            {
                WorkbookStylesPart workbookStylesPart =
                    workbookPart.AddNewPart
                        <WorkbookStylesPart>();
                workbookStylesPart.Stylesheet =
                    GenerateStylesheet();
                workbookStylesPart.Stylesheet.Save();
            }

            workbookPart.Workbook.Save();
        }

        /// <summary>
        /// Widths are in character units: A is narrow for the id, D is wide for descriptions, F is
        /// narrow for the unit of measure, and G to L share one width across a single range.
        /// </summary>
        private static Columns CreateColumns()
        {
            Columns columns = new Columns();
            columns.Append(
                new Column
                    {
                        Min = 1,
                        Max = 1,
                        Width = 5,
                        CustomWidth = true
                    });
            columns.Append(
                new Column
                    {
                        Min = 2,
                        Max = 3,
                        Width = 12,
                        CustomWidth = true
                    });
            
            columns.Append(
                new Column
                    {
                        Min = 4,
                        Max = 4,
                        Width = 70,
                        CustomWidth = true
                    });

            columns.Append(
                new Column
                    {
                        Min = 5,
                        Max = 5,
                        Width = 12,
                        CustomWidth = true
                    });
            columns.Append(
                new Column
                    {
                        Min = 6,
                        Max = 6,
                        Width = 5,
                        CustomWidth = true
                    });
            columns.Append(
                new Column
                    {
                        Min = 7,
                        Max = 12,
                        Width = 12,
                        CustomWidth = true
                    });
            return columns;
        }

        /// <summary>
        /// Each list's position defines its index. Reordering or inserting an entry shifts the
        /// meaning of the style fields and of the FontId, FillId, BorderId and NumberFormatId
        /// references below.
        /// </summary>
        private Stylesheet GenerateStylesheet()
        {
            // Custom number formats start at 164 because lower ids are reserved for built-in
            // formats.
            Stylesheet stylesheet =
                new Stylesheet(
                    new NumberingFormats(
                        new NumberingFormat()
                        {
                            NumberFormatId =164,
                            FormatCode = "@"
                        },
                        new NumberingFormat()
                        {
                            NumberFormatId = 165,
                            FormatCode = "€#,##0.00"
                        },
                        new NumberingFormat()
                        {
                            NumberFormatId =166,
                            FormatCode = "#,##0.00"
                        }),
                    new Fonts(
                        // Default 10
                        new Font(new FontSize() {Val = 10,}),
                        // Header bold white 10
                        new Font(
                            new FontSize() {Val = 10,},
                            new Bold(),
                            new Color()
                                {
                                    Rgb =
                                        HexBinaryValue.FromString("FFFFFF")
                                }),
                        // Bold 10
                         new Font(
                            new FontSize() {Val = 10},
                            new Bold())
                    ),
                    new Fills(
                        // Default index 0
                        new Fill(
                            new PatternFill(){PatternType = PatternValues.None}),
                        // Index 1
                        new Fill(
                            new PatternFill(){PatternType = PatternValues.DarkHorizontal}),
                        // total bold fill.
                        new Fill(
                            new PatternFill(new ForegroundColor()
                                                {
                                                    Rgb
                                                        =
                                                        new
                                                        HexBinaryValue
                                                            {
                                                                Value =
                                                                    "66666666"
                                                            }
                                                })
                                {
                                    // A solid pattern paints the cell with the foreground colour.
                                    // This is fill 2, which the header format uses.
                                    PatternType =
                                        PatternValues.Solid
                                })
                        ),
                    new Borders(
                        new Border(),
                        // Index 1 - left and right border
                        new Border(
                            new LeftBorder(
                                new Color() {Auto = true})
                                {
                                    Style = BorderStyleValues.Thin
                                },
                            new RightBorder(
                                new Color() {Auto = true})
                                {
                                    Style = BorderStyleValues.Thin
                                },
                            new DiagonalBorder()),
                        new Border(
                            new TopBorder(
                                new Color() {Auto = true})
                                {
                                    // Border 2 draws a thin top line. Format 4 uses it to set the
                                    // grand-total label apart from the rows above.
                                    Style = BorderStyleValues.Thin
                                }
                            )
                        ),
                    new CellFormats(
                        // Default style
                        new CellFormat(),
                        // Index 1
                        new CellFormat
                        {
                            FontId = 0,
                            FillId = 0,
                        },
                        // Index 2 - header
                        new CellFormat
                        { FontId = 1,FillId = 2 },
                        // Index 3 - bold
                        new CellFormat { FontId = 2 },
                        new CellFormat
                            {
                                FontId = 2,
                                NumberFormatId = 166,
                                BorderId = 2
                            },
                        // Index 5 - bold centered
                        new CellFormat
                        {
                            FontId = 2,
                            Alignment = new Alignment()
                                            {
                                                Horizontal = HorizontalAlignmentValues.Center,
                                                Vertical = VerticalAlignmentValues.Bottom,
                                             }
                        },
                         new CellFormat
                        {
                            FontId = 2,
                            NumberFormatId = 165,
                            ApplyNumberFormat = true,
                        },
                        // index 7
                        new CellFormat
                            {
                                FontId = 0,
                                NumberFormatId =166,
                            },
                        // Index 8 - bold 2 decimals
                        new CellFormat
                            {
                                FontId = 2,
                                NumberFormatId = 166,
                            }
                        ));

            return stylesheet;
        }


    }
}
