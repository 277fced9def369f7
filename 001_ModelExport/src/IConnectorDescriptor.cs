/*
 * Gives a connector's title and description and the netDxf layer it uses.
 */
using netDxf.Tables;

namespace ModelExport
{
    public interface IConnectorDescriptor
    {
        Layer Layer { get; set; }
        string Title { get; set; }
        string Description { get; set; }
    }
}
