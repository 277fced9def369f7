using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CalvaRex.Drawer.Model
{
    /// <summary>
    /// Deep copies and content text of model objects, through JSON. Only the stored state is
    /// written: settable or auto-implemented properties, not computed ones, back references to
    /// the project or analysis results. Shared objects stay shared in the copy.
    /// </summary>
    public static class ModelCopy
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ContractResolver = new StateResolver(),
            Culture = CultureInfo.InvariantCulture
        };

        public static string ToJson(object value) => JsonConvert.SerializeObject(value, Settings);

        /// <summary>
        /// A copy of the value's own type, also when T is its base class.
        /// </summary>
        public static T Copy<T>(T value)
        {
            var copy = (T)JsonConvert.DeserializeObject(ToJson(value), value.GetType(), Settings);
            if (copy is Project project)
                project.Elements.ForEach(e => e.Owner = project);
            return copy;
        }

        private class StateResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var info = member as PropertyInfo;
                var stored = info == null || info.GetSetMethod() != null
                    || info.DeclaringType.GetField($"<{info.Name}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance) != null;
                if (!stored || property.PropertyType == typeof(Project) || property.PropertyType == typeof(Annotation))
                    property.Ignored = true;
                return property;
            }
        }
    }
}
