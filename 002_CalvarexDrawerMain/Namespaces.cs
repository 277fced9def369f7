// Namespaces the program's files import and use nothing from; these types make them exist.

namespace Common
{
    internal static class NamespaceHolder
    {
    }
}

namespace CommonGUI
{
    internal static class NamespaceHolder
    {
    }
}

namespace DrawerView.Common
{
    internal static class NamespaceHolder
    {
    }
}

namespace CollisionReporting
{
    internal static class NamespaceHolder
    {
    }
}
