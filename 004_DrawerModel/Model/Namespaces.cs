// Namespaces the program's files import; these types make them exist.

namespace CalvaRex.Drawer.Model.Mapping
{
    public static class MappingNamespace
    {
    }
}

namespace CalvaRex.Drawer.Model.BuildingElemenents
{
    public static class BuildingElementsNamespace
    {
    }
}
