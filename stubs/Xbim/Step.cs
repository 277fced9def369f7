// Stand-in for Xbim (no registry serves it): the IFC2X3 attribute table and the STEP (ISO 10303-21) writer and reader behind SaveAs and CreateFrom.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xbim.Ifc2x3.ActorResource;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MaterialResource;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.ProfileResource;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.SharedBldgElements;
using Xbim.Ifc2x3.StructuralElementsDomain;
using Xbim.Ifc2x3.UtilityResource;
using Xbim.XbimExtensions.Interfaces;

namespace Xbim.IO
{
    /// <summary>
    /// The IFC2X3 entities the writer and the reader know, each with all its attributes in schema
    /// order, inherited ones first: '?' marks an optional one, '*' a derived one. An attribute
    /// without a property of that name is written as unset and skipped when read.
    /// </summary>
    public static class IfcMetaData
    {
        private const string Root = "GlobalId OwnerHistory ?Name ?Description";
        private const string Product = Root + " ?ObjectType ?ObjectPlacement ?Representation";
        private const string Element = Product + " ?Tag";

        private static readonly (Type Type, string Attributes)[] Table =
        {
            (typeof(IfcRoot), Root),
            (typeof(IfcProject), Root + " ?ObjectType ?LongName ?Phase RepresentationContexts UnitsInContext"),
            (typeof(IfcBuilding), Product + " ?LongName CompositionType ?ElevationOfRefHeight ?ElevationOfTerrain ?BuildingAddress"),
            (typeof(IfcWall), Element),
            (typeof(IfcWallStandardCase), Element),
            (typeof(IfcBeam), Element),
            (typeof(IfcColumn), Element),
            (typeof(IfcMember), Element),
            (typeof(IfcSlab), Element + " ?PredefinedType"),
            (typeof(IfcRoof), Element + " ShapeType"),
            (typeof(IfcBuildingElementPart), Element),
            (typeof(IfcWallType), Root + " ?ApplicableOccurrence ?HasPropertySets ?RepresentationMaps ?Tag ?ElementType PredefinedType"),
            (typeof(IfcRelAggregates), Root + " RelatingObject RelatedObjects"),
            (typeof(IfcRelContainedInSpatialStructure), Root + " RelatedElements RelatingStructure"),
            (typeof(IfcRelAssociatesMaterial), Root + " RelatedObjects RelatingMaterial"),
            (typeof(IfcOwnerHistory), "OwningUser OwningApplication ?State ChangeAction ?LastModifiedDate ?LastModifyingUser ?LastModifyingApplication CreationDate"),
            (typeof(IfcPersonAndOrganization), "ThePerson TheOrganization ?Roles"),
            (typeof(IfcPerson), "?Id ?FamilyName ?GivenName ?MiddleNames ?PrefixTitles ?SuffixTitles ?Roles ?Addresses"),
            (typeof(IfcOrganization), "?Id Name ?Description ?Roles ?Addresses"),
            (typeof(IfcApplication), "ApplicationDeveloper Version ApplicationFullName ApplicationIdentifier"),
            (typeof(IfcUnitAssignment), "Units"),
            (typeof(IfcSIUnit), "*Dimensions UnitType ?Prefix Name"),
            (typeof(IfcGeometricRepresentationContext), "?ContextIdentifier ?ContextType CoordinateSpaceDimension ?Precision WorldCoordinateSystem ?TrueNorth"),
            (typeof(IfcCartesianPoint), "Coordinates"),
            (typeof(IfcDirection), "DirectionRatios"),
            (typeof(IfcAxis2Placement3D), "Location ?Axis ?RefDirection"),
            (typeof(IfcLocalPlacement), "?PlacementRelTo RelativePlacement"),
            (typeof(IfcPolyline), "Points"),
            (typeof(IfcArbitraryClosedProfileDef), "ProfileType ?ProfileName OuterCurve"),
            (typeof(IfcExtrudedAreaSolid), "SweptArea Position ExtrudedDirection Depth"),
            (typeof(IfcShapeRepresentation), "ContextOfItems ?RepresentationIdentifier ?RepresentationType Items"),
            (typeof(IfcProductDefinitionShape), "?Name ?Description Representations"),
            (typeof(IfcMaterial), "Name"),
            (typeof(IfcPresentationLayerAssignment), "Name ?Description AssignedItems ?Identifier"),
        };

        private static readonly Dictionary<Type, string[]> Attrs = Table.ToDictionary(t => t.Type, t => t.Attributes.Split(' '));
        private static readonly Dictionary<string, Type> Names = Table.ToDictionary(t => t.Type.Name.ToUpperInvariant(), t => t.Type);

        /// <summary>
        /// The id here is the type's position in Table (IfcRoot is 0, IfcProject is 1), which is
        /// not the numbering Xbim gives its types. An id read from the real library therefore names
        /// another type, and an id past the table's end throws IndexOutOfRangeException.
        /// </summary>
        public static Type GetType(short typeId) => Table[typeId].Type;

        internal static short TypeId(Type type) => (short)Array.FindIndex(Table, t => t.Type == type);

        internal static Type ByName(string stepName) => Names.TryGetValue(stepName, out var t) ? t : null;

        /// <summary>
        /// A class outside the table (the property-set samples) has its base's attributes, then its own
        /// public properties in declaration order.
        /// </summary>
        internal static string[] Attributes(Type type) =>
            Attrs.TryGetValue(type, out var a) ? a
            : type == typeof(XbimInstance) ? new string[0]
            : Attributes(type.BaseType).Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(p => p.Name)).ToArray();

        internal static PropertyInfo Property(Type type, string attribute) => attribute[0] == '*' ? null : type.GetProperty(attribute.TrimStart('?'));
    }

    internal static class StepFile
    {
        internal static void Write(XbimModel model, string path)
        {
            using (var w = new StreamWriter(path))
            {
                w.WriteLine("ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');");
                w.WriteLine("FILE_NAME({0},'{1:s}',(''),(''),'','','');", Quote(Path.GetFileName(path)), DateTime.Now);
                w.WriteLine("FILE_SCHEMA(('IFC2X3'));\nENDSEC;\nDATA;");
                foreach (var e in model.Instances)
                {
                    var t = e.GetType();
                    var values = IfcMetaData.Attributes(t).Select(a => a[0] == '*' ? "*" : IfcMetaData.Property(t, a) is PropertyInfo p
                        ? Value(p.GetValue(e), Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType) : "$");
                    w.WriteLine("#{0}={1}({2});", e.EntityLabel, t.Name.ToUpperInvariant(), string.Join(",", values));
                }
                w.WriteLine("ENDSEC;\nEND-ISO-10303-21;");
            }
        }

        /// <summary>
        /// A measure or label inside a select (declared as another type) is written typed, e.g. IFCREAL(1.).
        /// </summary>
        private static string Value(object v, Type declared)
        {
            switch (v)
            {
                case null:
                    return "$";
                case XbimInstance e:
                    return "#" + e.EntityLabel;
                case string s:
                    return Quote(s);
                case Enum _:
                    return "." + v + ".";
                case double d:
                    var r = d.ToString("R", CultureInfo.InvariantCulture);
                    return r.Contains(".") ? r : r.Contains("E") ? r.Replace("E", ".E") : r + ".";
                case IfcValue iv:
                    var inner = Value(iv.Value, null);
                    return iv.GetType() == declared || inner == "$" ? inner : iv.GetType().Name.ToUpperInvariant() + "(" + inner + ")";
                case IList l:
                    return "(" + string.Join(",", l.Cast<object>().Select(x => Value(x, null))) + ")";
                default:
                    return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Doubles quotes and backslashes; characters outside printable ASCII go as \X2\hhhh...\X0\.
        /// </summary>
        private static string Quote(string s)
        {
            var b = new StringBuilder("'");
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] == '\'' || s[i] == '\\')
                    b.Append(s[i]).Append(s[i]);
                else if (s[i] >= ' ' && s[i] <= '~')
                    b.Append(s[i]);
                else
                {
                    b.Append("\\X2\\");
                    for (; i < s.Length && (s[i] < ' ' || s[i] > '~'); i++)
                        b.Append(((int)s[i]).ToString("X4"));
                    b.Append("\\X0\\");
                    i--;
                }
            }
            return b.Append('\'').ToString();
        }

        /// <summary>
        /// Makes the table's entities of the DATA section, skipping all others, then maps each one's
        /// attributes by schema order. A value the stand-in's property cannot hold (an unknown entity
        /// or enumeration literal) stays unset.
        /// </summary>
        internal static void Read(XbimModel model, string path)
        {
            var records = new List<(XbimInstance, List<object>)>();
            foreach (var (label, name, args) in new Parser(File.ReadAllText(path)).Records())
            {
                var t = IfcMetaData.ByName(name);
                if (t != null && !t.IsAbstract)
                    records.Add((model.Instances.Add((XbimInstance)Activator.CreateInstance(t), label), args));
            }
            foreach (var (e, args) in records)
            {
                var attributes = IfcMetaData.Attributes(e.GetType());
                for (var k = 0; k < attributes.Length && k < args.Count; k++)
                {
                    var p = IfcMetaData.Property(e.GetType(), attributes[k]);
                    if (p == null || args[k] == null)
                        continue;
                    try
                    {
                        if (p.GetValue(e) is IList list)
                        {
                            foreach (var x in (List<object>)args[k])
                                if (ToType(x, p.PropertyType.GetGenericArguments()[0], model) is object v)
                                    list.Add(v);
                        }
                        else
                            p.SetValue(e, ToType(args[k], p.PropertyType, model));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private static object ToType(object v, Type t, XbimModel model)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (v is int label)
                return t.IsInstanceOfType(model.Instances[label]) ? model.Instances[label] : null;
            if (v is Literal l)
                return Enum.Parse(t, l.Text);
            return t == typeof(IfcLabel) ? new IfcLabel((string)v) : Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        private sealed class Literal
        {
            public string Text;
        }

        /// <summary>
        /// Reads the records of the DATA section. Values: null for $ and *, int for a #reference, double,
        /// string, Literal for .ENUM., List for (...); a typed value such as IFCLABEL('x') gives its inner value.
        /// </summary>
        private sealed class Parser
        {
            private readonly string s;
            private int i;

            public Parser(string text)
            {
                s = text;
                i = s.IndexOf("DATA;", StringComparison.Ordinal) + 5;
                if (i < 5 || !Regex.IsMatch(s, @"FILE_SCHEMA\s*\(\s*\(\s*'IFC2X3'", RegexOptions.IgnoreCase))
                    throw new InvalidDataException("Not an IFC2X3 STEP file");
            }

            public IEnumerable<(int, string, List<object>)> Records()
            {
                for (Skip(); s[i] == '#'; Skip())
                {
                    i++;
                    var label = int.Parse(Word());
                    Expect('=');
                    Skip();
                    var name = Word().ToUpperInvariant();
                    var args = (List<object>)Value();
                    Expect(';');
                    yield return (label, name, args);
                }
            }

            private object Value()
            {
                Skip();
                var c = s[i];
                if (c == '(')
                {
                    var list = new List<object>();
                    for (i++; ; )
                    {
                        Skip();
                        if (s[i] == ')')
                        {
                            i++;
                            return list;
                        }
                        if (s[i] == ',')
                            i++;
                        else
                            list.Add(Value());
                    }
                }
                if (c == '\'')
                {
                    // A doubled quote inside the string is skipped over.
                    var k = i + 1;
                    while ((k = s.IndexOf('\'', k) + 1) < s.Length && s[k] == '\'')
                        k++;
                    var raw = s.Substring(i + 1, k - i - 2);
                    i = k;
                    return Decode(raw);
                }
                if (c == '$' || c == '*')
                {
                    i++;
                    return null;
                }
                if (c == '#')
                {
                    i++;
                    return int.Parse(Word());
                }
                if (c == '.')
                {
                    i++;
                    var text = Word();
                    i++;
                    return new Literal { Text = text };
                }
                if (c == '"')
                {
                    i = s.IndexOf('"', i + 1) + 1;
                    return null;
                }
                if (char.IsLetter(c))
                {
                    Word();
                    var inner = (List<object>)Value();
                    return inner.Count > 0 ? inner[0] : null;
                }
                var start = i;
                while ("+-.0123456789Ee".IndexOf(s[i]) >= 0)
                    i++;
                return double.Parse(s.Substring(start, i - start), CultureInfo.InvariantCulture);
            }

            private string Word()
            {
                var start = i;
                while (char.IsLetterOrDigit(s[i]) || s[i] == '_')
                    i++;
                return s.Substring(start, i - start);
            }

            private void Skip()
            {
                while (true)
                {
                    while (char.IsWhiteSpace(s[i]))
                        i++;
                    if (string.CompareOrdinal(s, i, "/*", 0, 2) != 0)
                        return;
                    i = s.IndexOf("*/", i + 2, StringComparison.Ordinal) + 2;
                }
            }

            private void Expect(char c)
            {
                Skip();
                if (s[i++] != c)
                    throw new InvalidDataException("'" + c + "' expected at " + (i - 1));
            }

            private static string Decode(string raw) => Regex.Replace(raw, @"''|\\\\|\\X2\\((?:[0-9A-F]{4})*)\\X0\\|\\X\\([0-9A-F]{2})|\\S\\(.)", m =>
                m.Value == "''" ? "'"
                : m.Value == "\\\\" ? "\\"
                : m.Groups[1].Success ? new string(Enumerable.Range(0, m.Groups[1].Length / 4).Select(k => (char)Convert.ToInt32(m.Groups[1].Value.Substring(4 * k, 4), 16)).ToArray())
                : m.Groups[2].Success ? ((char)Convert.ToInt32(m.Groups[2].Value, 16)).ToString()
                : ((char)(m.Groups[3].Value[0] + 128)).ToString());
        }
    }
}
