// Stand-in for Xbim (no registry serves it): the helpers the IFC export calls on points, placements, the project and the building.
using System.Linq;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.XbimExtensions;

namespace Xbim.Ifc2x3.Extensions
{
    public static class IfcExtensions
    {
        public static void SetXY(this IfcCartesianPoint p, double x, double y)
        {
            p.Coordinates.Clear();
            p.Coordinates.AddRange(new[] { x, y });
        }

        public static void SetXYZ(this IfcCartesianPoint p, double x, double y, double z)
        {
            p.Coordinates.Clear();
            p.Coordinates.AddRange(new[] { x, y, z });
        }

        public static void SetXYZ(this IfcDirection d, double x, double y, double z)
        {
            d.DirectionRatios.Clear();
            d.DirectionRatios.AddRange(new[] { x, y, z });
        }

        public static void SetNewLocation(this IfcAxis2Placement3D a, double x, double y, double z)
        {
            a.Location = a.Model.Instances.New<IfcCartesianPoint>();
            a.Location.SetXYZ(x, y, z);
        }

        /// <summary>
        /// Units in millimetres, square and cubic metres and radians, and the 3D "Model" context at the
        /// origin (SIUnitsUK is the only choice).
        /// </summary>
        public static void Initialize(this IfcProject p, ProjectUnits units)
        {
            var i = p.Model.Instances;
            p.UnitsInContext = i.New<IfcUnitAssignment>();
            foreach (var (type, prefix, name) in new[]
            {
                (IfcUnitEnum.LENGTHUNIT, (IfcSIPrefix?)IfcSIPrefix.MILLI, IfcSIUnitName.METRE),
                (IfcUnitEnum.AREAUNIT, null, IfcSIUnitName.SQUARE_METRE),
                (IfcUnitEnum.VOLUMEUNIT, null, IfcSIUnitName.CUBIC_METRE),
                (IfcUnitEnum.PLANEANGLEUNIT, null, IfcSIUnitName.RADIAN)
            })
            {
                p.UnitsInContext.Units.Add(i.New<IfcSIUnit>(u =>
                {
                    u.UnitType = type;
                    u.Prefix = prefix;
                    u.Name = name;
                }));
            }
            var origin = i.New<IfcAxis2Placement3D>();
            origin.SetNewLocation(0, 0, 0);
            p.RepresentationContexts.Add(i.New<IfcGeometricRepresentationContext>(c =>
            {
                c.ContextType = "Model";
                c.CoordinateSpaceDimension = 3;
                c.WorldCoordinateSystem = origin;
            }));
        }

        public static IfcGeometricRepresentationContext ModelContext(this IfcProject p) => p.RepresentationContexts.FirstOrDefault(c => c.ContextType == "Model");

        /// <summary>
        /// Adds the building to the project's aggregation, made on first use.
        /// </summary>
        public static void AddBuilding(this IfcProject p, IfcBuilding building)
        {
            var rel = p.Model.Instances.OfType<IfcRelAggregates>().FirstOrDefault(r => r.RelatingObject == p)
                ?? p.Model.Instances.New<IfcRelAggregates>(r => r.RelatingObject = p);
            rel.RelatedObjects.Add(building);
        }

        /// <summary>
        /// Adds the element to the building's containment relation, made on first use (again if a
        /// transaction undid it); null is ignored.
        /// </summary>
        public static void AddElement(this IfcBuilding b, IfcProduct element)
        {
            if (element == null)
                return;
            if (b.Contains == null || b.Model.Instances[b.Contains.EntityLabel] != b.Contains)
                b.Contains = b.Model.Instances.New<IfcRelContainedInSpatialStructure>(r => r.RelatingStructure = b);
            b.Contains.RelatedElements.Add(element);
        }
    }
}
