using System.Collections.Generic;

namespace ModelExport.BillOfQty
{
    /// <summary>
    /// One bill-of-quantities category: its title and the element rows listed under it.
    /// </summary>
    class BillOfQtysRow
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public string Uom { get; set; }

        public string Code { get; set; }

        public string Producer { get; set; }

        public RowType RowType { get; set; }

        public List<BillOfQtysElement> Elements { get; } = new List<BillOfQtysElement>();
    }
}
