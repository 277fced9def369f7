/*
 * Categories a bill-of-quantities row can fall into, from structural members to hardware.
 */
namespace ModelExport.BillOfQty
{
    public enum RowType
    {
        Beam,
        Floor,
        Wall,
        Panel,
        Board,
        Anchors,
        OtherHardware,
        Chemicals,
        Connectors,
        Other,
    }
}
