/*
 * Writes a project's bill of quantities to a spreadsheet file: each enabled mode flattens the
 * model into rows, then the matching compiler writes those rows into one shared workbook part.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using CalvaRex.Drawer.Model;

namespace ModelExport.BillOfQty
{
    public class BillOfQuantities
    {
        public bool IsSimple { get; set; }

        public bool IsComplex { get; set; }

        public void WriteToFile(Project modelProject, string outputFile)
        {
            // Create overwrites an existing file at outputFile, and disposing the document at the
            // end of the using block saves and closes the package.
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(outputFile, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                // The two flags are checked independently, so with both set, the simple and
                // complex compilers each write into the same workbook part, simple first.
                if(IsSimple)
                {
                    var toRow = new SimpleElementToRow();
                    toRow.Run(modelProject);

                    var excelCompiler = new SimpleBillOfQuantitiesCompiler();
                    excelCompiler.CreateExcelDoc(workbookPart, toRow.Rows);
                }

                if (IsComplex)
                {
                    var toRow = new ComplexElementToRow();
                    toRow.Run(modelProject);

                    var excelCompiler = new ComplexBillOfQuantitiesCompiler();
                    excelCompiler.CreateExcelDoc(workbookPart, toRow.Rows);
                }
            }
        }
    }
}
