using System;
using System.Linq;
using System.Reflection;
using CalvaRex.Drawer.Model;
using ModelExport.BillOfQty;
using Xunit;

namespace Drawer.Tests.BillOfQty
{
    public class ComplexElementToRowTests
    {
        [Fact]
        public void RowsDescribedNoOrBlankAreSkipped()
        {
            // Every Visit takes a model element, whose Point3D fields do not load under Mono, so
            // the private AddRow is called by reflection; Run hands the rows on as WriteToFile does.
            var toRow = new ComplexElementToRow();
            var addRow = typeof(ComplexElementToRow).GetMethod("AddRow", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var description in new[] { "NO", " ", "Chemical anchor M12" })
                addRow.Invoke(toRow, new object[] { new BillOfQtysRow { Description = description, RowType = RowType.Chemicals },
                    new BillOfQtysElement { Name = "W1", Qty = 2 }, (Func<BillOfQtysRow, bool>)(r => r.Description == description) });
            var row = Assert.Single(toRow.Run(new Project()));
            Assert.Equal("Chemical anchor M12", row.Description);
            Assert.Equal(1, row.Id);
        }
    }
}
