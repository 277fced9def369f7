using System;

// ReSharper's attribute for methods that raise PropertyChanged; it only marks them.
namespace CalvaRex.Drawer.GuiComponents.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}

namespace RssReader.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
