/*
 * A named quantity entry with optional X, Y and Z coordinates.
 */
namespace ModelExport.BillOfQty
{
    class BillOfQtysElement
    {
        public string Name { get; set; }

        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }
        public double Qty { get; set; }
    }
}
