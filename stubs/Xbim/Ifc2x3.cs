// Stand-in for Xbim (no registry serves it): the IFC2X3 entities the IFC export writes and the import reads, with the properties they use.
using System.Collections.Generic;
using Xbim.Ifc2x3.ActorResource;
using Xbim.Ifc2x3.DateTimeResource;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MaterialResource;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.ProfileResource;
using Xbim.Ifc2x3.PropertyResource;
using Xbim.Ifc2x3.QuantityResource;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.UtilityResource;
using Xbim.XbimExtensions.Interfaces;

namespace Xbim.Ifc2x3.Kernel
{
    public abstract class IfcRoot : XbimInstance
    {
        public string GlobalId { get; set; }
        public IfcOwnerHistory OwnerHistory { get; set; }
        public IfcLabel? Name { get; set; }
        public string Description { get; set; }
    }

    public abstract class IfcObject : IfcRoot
    {
    }

    public abstract class IfcProduct : IfcObject
    {
        public IfcLocalPlacement ObjectPlacement { get; set; }
        public IfcProductDefinitionShape Representation { get; set; }
    }

    public class IfcProject : IfcObject
    {
        public List<IfcGeometricRepresentationContext> RepresentationContexts { get; } = new List<IfcGeometricRepresentationContext>();
        public IfcUnitAssignment UnitsInContext { get; set; }
    }

    public class IfcRelAggregates : IfcRoot
    {
        public IfcObject RelatingObject { get; set; }
        public List<IfcObject> RelatedObjects { get; } = new List<IfcObject>();
    }

    public class IfcPropertySet : IfcRoot
    {
        public List<IfcProperty> HasProperties { get; } = new List<IfcProperty>();
    }

    public class IfcRelDefinesByProperties : IfcRoot
    {
        public List<IfcObject> RelatedObjects { get; } = new List<IfcObject>();
        /// <summary>
        /// Typed as any IfcRoot here, while in IFC2X3 this attribute must be an
        /// IfcPropertySetDefinition.
        /// </summary>
        public IfcRoot RelatingPropertyDefinition { get; set; }
    }
}

namespace Xbim.Ifc2x3.ProductExtension
{
    public abstract class IfcBuildingElement : IfcProduct
    {
    }

    public class IfcBuilding : IfcProduct
    {
        public IfcElementCompositionEnum CompositionType { get; set; }

        /// <summary>
        /// The relation AddElement fills.
        /// </summary>
        internal IfcRelContainedInSpatialStructure Contains;
    }

    public class IfcRelContainedInSpatialStructure : IfcRoot
    {
        public List<IfcProduct> RelatedElements { get; } = new List<IfcProduct>();
        public IfcBuilding RelatingStructure { get; set; }
    }

    public class IfcRelAssociatesMaterial : IfcRoot
    {
        public List<IfcRoot> RelatedObjects { get; } = new List<IfcRoot>();
        public IfcMaterial RelatingMaterial { get; set; }
    }

    public class IfcElementQuantity : IfcRoot
    {
        /// <summary>
        /// Holds only area quantities, whereas in IFC2X3 Quantities is a set of any
        /// IfcPhysicalQuantity, such as lengths, volumes or weights.
        /// </summary>
        public List<IfcQuantityArea> Quantities { get; } = new List<IfcQuantityArea>();
    }

    /// <summary>
    /// Only ELEMENT is declared, while IFC2X3 also defines COMPLEX and PARTIAL; with this stub's
    /// reader, a building whose file says COMPLEX or PARTIAL keeps the default ELEMENT.
    /// </summary>
    public enum IfcElementCompositionEnum { ELEMENT }
}

namespace Xbim.Ifc2x3.SharedBldgElements
{
    public class IfcWall : IfcBuildingElement
    {
    }

    public class IfcWallStandardCase : IfcWall
    {
    }

    public class IfcBeam : IfcBuildingElement
    {
    }

    public class IfcColumn : IfcBuildingElement
    {
    }

    public class IfcMember : IfcBuildingElement
    {
    }

    public class IfcSlab : IfcBuildingElement
    {
    }

    public class IfcRoof : IfcBuildingElement
    {
    }

    public class IfcWallType : IfcRoot
    {
        public IfcWallTypeEnum PredefinedType { get; set; }
    }

    /// <summary>
    /// Only POLYGONAL is declared, while IFC2X3 also has STANDARD, SHEAR, ELEMENTEDWALL,
    /// PLUMBINGWALL, USERDEFINED and NOTDEFINED; any of these read from a file leaves
    /// PredefinedType at POLYGONAL.
    /// </summary>
    public enum IfcWallTypeEnum { POLYGONAL }
}

namespace Xbim.Ifc2x3.StructuralElementsDomain
{
    public class IfcBuildingElementPart : IfcBuildingElement
    {
    }
}

namespace Xbim.Ifc2x3.UtilityResource
{
    public class IfcOwnerHistory : XbimInstance
    {
        public IfcPersonAndOrganization OwningUser { get; set; }
        public IfcApplication OwningApplication { get; set; }
        public IfcChangeActionEnum ChangeAction { get; set; }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public int CreationDate { get; set; }
    }

    public class IfcApplication : XbimInstance
    {
        public IfcOrganization ApplicationDeveloper { get; set; }
        public string Version { get; set; }
        public string ApplicationFullName { get; set; }
        public string ApplicationIdentifier { get; set; }
    }

    /// <summary>
    /// Only ADDED is declared, unlike IFC2X3, which also defines NOCHANGE, MODIFIED and DELETED
    /// among others; another literal read from a file leaves ChangeAction at ADDED.
    /// </summary>
    public enum IfcChangeActionEnum { ADDED }
}

namespace Xbim.Ifc2x3.ActorResource
{
    public class IfcPersonAndOrganization : XbimInstance
    {
        public IfcPerson ThePerson { get; set; }
        public IfcOrganization TheOrganization { get; set; }
    }

    public class IfcPerson : XbimInstance
    {
        public string FamilyName { get; set; }
        public string GivenName { get; set; }
    }

    public class IfcOrganization : XbimInstance
    {
        public string Name { get; set; }
    }

    public class IfcPostalAddress : XbimInstance
    {
        public string InternalLocation { get; set; }
        public string[] AddressLines { get; private set; }
        public string Town { get; set; }
        public string PostalCode { get; set; }

        public void SetAddressLines(string[] lines) => AddressLines = lines;
    }

    public class IfcTelecomAddress : XbimInstance
    {
        public string[] TelephoneNumbers { get; private set; }
        public string[] ElectronicMailAddresses { get; private set; }

        public void SetTelephoneNumbers(string[] numbers) => TelephoneNumbers = numbers;

        public void SetElectronicMailAddress(string[] addresses) => ElectronicMailAddresses = addresses;
    }
}

namespace Xbim.Ifc2x3.MeasureResource
{
    /// <summary>
    /// A typed value, written as IFCTYPENAME(value) where a select holds it.
    /// </summary>
    public interface IfcValue
    {
        object Value { get; }
    }

    public struct IfcLabel : IfcValue
    {
        private readonly string value;

        public IfcLabel(string value)
        {
            this.value = value;
        }

        public object Value => value;

        public static implicit operator IfcLabel(string value) => new IfcLabel(value);

        public static explicit operator string(IfcLabel label) => label.value;

        public override string ToString() => value;
    }

    public struct IfcReal : IfcValue
    {
        public IfcReal(double value) => Value = value;
        public object Value { get; }
    }

    public struct IfcTimeMeasure : IfcValue
    {
        public IfcTimeMeasure(double value) => Value = value;
        public object Value { get; }
    }

    public struct IfcMassMeasure : IfcValue
    {
        public IfcMassMeasure(double value) => Value = value;
        public object Value { get; }
    }

    public struct IfcMonetaryMeasure : IfcValue
    {
        public IfcMonetaryMeasure(double value) => Value = value;
        public object Value { get; }
    }

    public class IfcUnitAssignment : XbimInstance
    {
        public List<IfcNamedUnit> Units { get; } = new List<IfcNamedUnit>();
    }

    public abstract class IfcNamedUnit : XbimInstance
    {
        public IfcDimensionalExponents Dimensions { get; set; }
        public IfcUnitEnum UnitType { get; set; }
    }

    public class IfcSIUnit : IfcNamedUnit
    {
        public IfcSIPrefix? Prefix { get; set; }
        public IfcSIUnitName Name { get; set; }
    }

    public class IfcContextDependentUnit : IfcNamedUnit
    {
        public string Name { get; set; }
    }

    public class IfcDimensionalExponents : XbimInstance
    {
        public int LengthExponent { get; set; }
        public int MassExponent { get; set; }
        public int TimeExponent { get; set; }
        public int ElectricCurrentExponent { get; set; }
        public int ThermodynamicTemperatureExponent { get; set; }
        public int AmountOfSubstanceExponent { get; set; }
        public int LuminousIntensityExponent { get; set; }
    }

    public class IfcMeasureWithUnit : XbimInstance
    {
        public IfcValue ValueComponent { get; set; }
        public IfcNamedUnit UnitComponent { get; set; }
    }

    /// <summary>
    /// Seven IFC2X3 unit types are declared, where the schema lists many more, such as FORCEUNIT,
    /// PRESSUREUNIT and USERDEFINED; an IfcSIUnit read with one of those keeps UnitType at
    /// LENGTHUNIT, the enum's default.
    /// </summary>
    public enum IfcUnitEnum { LENGTHUNIT, AREAUNIT, VOLUMEUNIT, PLANEANGLEUNIT, TIMEUNIT, MASSUNIT, FREQUENCYUNIT }

    /// <summary>
    /// All IFC2X3 unit names, so that any unit of a file reads back.
    /// </summary>
    public enum IfcSIUnitName
    {
        AMPERE, BECQUEREL, CANDELA, COULOMB, CUBIC_METRE, DEGREE_CELSIUS, FARAD, GRAM, GRAY, HENRY, HERTZ, JOULE, KELVIN, LUMEN, LUX,
        METRE, MOLE, NEWTON, OHM, PASCAL, RADIAN, SECOND, SIEMENS, SIEVERT, SQUARE_METRE, STERADIAN, TESLA, VOLT, WATT, WEBER
    }

    /// <summary>
    /// All IFC2X3 prefixes, so that any prefix of a file reads back.
    /// </summary>
    public enum IfcSIPrefix { EXA, PETA, TERA, GIGA, MEGA, KILO, HECTO, DECA, DECI, CENTI, MILLI, MICRO, NANO, PICO, FEMTO, ATTO }
}

namespace Xbim.Ifc2x3.GeometryResource
{
    public class IfcCartesianPoint : XbimInstance
    {
        public List<double> Coordinates { get; } = new List<double>();
    }

    public class IfcDirection : XbimInstance
    {
        public List<double> DirectionRatios { get; } = new List<double>();
    }

    public class IfcAxis2Placement3D : XbimInstance
    {
        public IfcCartesianPoint Location { get; set; }
        public IfcDirection Axis { get; set; }
        public IfcDirection RefDirection { get; set; }
    }

    public class IfcPolyline : XbimInstance
    {
        public List<IfcCartesianPoint> Points { get; } = new List<IfcCartesianPoint>();
    }
}

namespace Xbim.Ifc2x3.GeometricConstraintResource
{
    public class IfcLocalPlacement : XbimInstance
    {
        public IfcLocalPlacement PlacementRelTo { get; set; }
        public IfcAxis2Placement3D RelativePlacement { get; set; }
    }
}

namespace Xbim.Ifc2x3.ProfileResource
{
    public class IfcArbitraryClosedProfileDef : XbimInstance
    {
        public IfcProfileTypeEnum ProfileType { get; set; }
        public IfcPolyline OuterCurve { get; set; }
    }

    public enum IfcProfileTypeEnum { CURVE, AREA }
}

namespace Xbim.Ifc2x3.GeometricModelResource
{
    public class IfcExtrudedAreaSolid : XbimInstance
    {
        public IfcArbitraryClosedProfileDef SweptArea { get; set; }
        public IfcAxis2Placement3D Position { get; set; }
        public IfcDirection ExtrudedDirection { get; set; }
        public double Depth { get; set; }
    }
}

namespace Xbim.Ifc2x3.RepresentationResource
{
    public class IfcGeometricRepresentationContext : XbimInstance
    {
        public string ContextType { get; set; }
        public int CoordinateSpaceDimension { get; set; }
        public IfcAxis2Placement3D WorldCoordinateSystem { get; set; }
    }

    public class IfcShapeRepresentation : XbimInstance
    {
        public IfcGeometricRepresentationContext ContextOfItems { get; set; }
        public string RepresentationIdentifier { get; set; }
        public string RepresentationType { get; set; }
        public List<XbimInstance> Items { get; } = new List<XbimInstance>();
    }

    public class IfcProductDefinitionShape : XbimInstance
    {
        public List<IfcShapeRepresentation> Representations { get; } = new List<IfcShapeRepresentation>();
    }
}

namespace Xbim.Ifc2x3.PresentationOrganizationResource
{
    public class IfcPresentationLayerAssignment : XbimInstance
    {
        public string Name { get; set; }
        public List<IfcShapeRepresentation> AssignedItems { get; } = new List<IfcShapeRepresentation>();
    }
}

namespace Xbim.Ifc2x3.MaterialResource
{
    public class IfcMaterial : XbimInstance
    {
        public string Name { get; set; }
    }

    public class IfcMaterialList : XbimInstance
    {
        public List<IfcMaterial> Materials { get; } = new List<IfcMaterial>();
    }

    public class IfcMaterialLayer : XbimInstance
    {
        public IfcMaterial Material { get; set; }
        public double LayerThickness { get; set; }
    }
}

// The classes below serve only the property-set samples at the end of the IFC export, which nothing calls.

namespace Xbim.Ifc2x3.PropertyResource
{
    public abstract class IfcProperty : XbimInstance
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class IfcPropertySingleValue : IfcProperty
    {
        public IfcValue NominalValue { get; set; }
        public IfcNamedUnit Unit { get; set; }
    }

    public class IfcPropertyEnumeratedValue : IfcProperty
    {
        public List<IfcValue> EnumerationValues { get; } = new List<IfcValue>();
        public IfcPropertyEnumeration EnumerationReference { get; set; }
    }

    public class IfcPropertyEnumeration : XbimInstance
    {
        public string Name { get; set; }
        public List<IfcValue> EnumerationValues { get; } = new List<IfcValue>();
    }

    public class IfcPropertyBoundedValue : IfcProperty
    {
        public IfcValue UpperBoundValue { get; set; }
        public IfcValue LowerBoundValue { get; set; }
        public IfcNamedUnit Unit { get; set; }
    }

    public class IfcPropertyTableValue : IfcProperty
    {
        public List<IfcValue> DefiningValues { get; } = new List<IfcValue>();
        public List<IfcValue> DefinedValues { get; } = new List<IfcValue>();
        public IfcNamedUnit DefinedUnit { get; set; }
    }

    public class IfcPropertyListValue : IfcProperty
    {
        public List<IfcValue> ListValues { get; } = new List<IfcValue>();
    }

    public class IfcPropertyReferenceValue : IfcProperty
    {
        public XbimInstance PropertyReference { get; set; }
    }
}

namespace Xbim.Ifc2x3.QuantityResource
{
    public class IfcQuantityArea : XbimInstance
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public IfcNamedUnit Unit { get; set; }
        public double AreaValue { get; set; }
    }
}

namespace Xbim.Ifc2x3.DateTimeResource
{
    public class IfcDateAndTime : XbimInstance
    {
        public IfcCalendarDate DateComponent { get; set; }
        public IfcLocalTime TimeComponent { get; set; }
    }

    public class IfcCalendarDate : XbimInstance
    {
        public int DayComponent { get; set; }
        public int MonthComponent { get; set; }
        public int YearComponent { get; set; }
    }

    public class IfcLocalTime : XbimInstance
    {
        public int HourComponent { get; set; }
        public int MinuteComponent { get; set; }
        public double SecondComponent { get; set; }
    }
}

namespace Xbim.Ifc2x3.ExternalReferenceResource
{
    public class IfcDocumentReference : XbimInstance
    {
        public string Location { get; set; }
        public string Name { get; set; }
    }
}

namespace Xbim.Ifc2x3.TimeSeriesResource
{
    public class IfcRegularTimeSeries : XbimInstance
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public IfcCalendarDate StartTime { get; set; }
        public IfcCalendarDate EndTime { get; set; }
        public IfcTimeSeriesDataTypeEnum TimeSeriesDataType { get; set; }
        public IfcDataOriginEnum DataOrigin { get; set; }
        public double TimeStep { get; set; }
    }

    /// <summary>
    /// Only CONTINUOUS is declared; IFC2X3 also defines DISCRETE, NOTDEFINED and other data types.
    /// </summary>
    public enum IfcTimeSeriesDataTypeEnum { CONTINUOUS }

    /// <summary>
    /// Only MEASURED is declared; IFC2X3 also has PREDICTED, SIMULATED, USERDEFINED and NOTDEFINED.
    /// </summary>
    public enum IfcDataOriginEnum { MEASURED }
}

namespace Xbim.Ifc2x3.CostResource
{
    public abstract class IfcAppliedValue : XbimInstance
    {
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// A measure (IfcMonetaryMeasure) or an IfcMeasureWithUnit.
        /// </summary>
        public object Value { get; set; }

        public IfcCalendarDate ApplicableDate { get; set; }
        public IfcCalendarDate FixedUntilDate { get; set; }
    }

    public class IfcCostValue : IfcAppliedValue
    {
        public string CostType { get; set; }
        public string Condition { get; set; }
    }

    public class IfcEnvironmentalImpactValue : IfcAppliedValue
    {
        public string ImpactType { get; set; }
        public IfcEnvironmentalImpactCategoryEnum Category { get; set; }
    }

    /// <summary>
    /// Only MANUFACTURE is declared; IFC2X3 also lists EXTRACTION, TRANSPORTATION, INSTALLATION,
    /// DISPOSAL and others.
    /// </summary>
    public enum IfcEnvironmentalImpactCategoryEnum { MANUFACTURE }
}
