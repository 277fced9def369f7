namespace CalvaRex.Drawer.Model
{
    /// <summary>
    /// Shear anchors. The product names are the same values as the kinds the drawings describe.
    /// </summary>
    public enum ShearAnchorType
    {
        RolledStrapTie,
        AngleBracketOnConcrete,
        AngleBracketOnWood,
        GroundShearPlate,
        GroundShearPlateDouble,
        Airtech,
        TimberFrame_RolledStrap = RolledStrapTie,
        CarroPro_PerforatedAngleBracket_TCN2AV2 = AngleBracketOnConcrete,
        Rothoblaas_3DProfile_R3D2V2 = AngleBracketOnWood,
        CompactConnectors_AngleBracket_AC8 = GroundShearPlate,
        TimberFrame_AngleBracket = GroundShearPlateDouble,
        Timberfix_Airtech_TX100 = Airtech
    }

    /// <summary>
    /// Traction anchors. The product names are the same values as the kinds the drawings describe.
    /// </summary>
    public enum TractionAnchorType
    {
        RolledStrapTie,
        SingleHoldDown,
        DoubleHoldDown,
        RegularTractionPlate,
        DiagonalTractionPlate,
        HoldDownWithGap,
        TimberFrame_RolledStrap = RolledStrapTie,
        CarroPro_TiebackConnector_TCN14 = SingleHoldDown,
        SimpsonStrong_Tie_HTT22 = DoubleHoldDown,
        CarroPro_PlateConnector_TYC8V3 = RegularTractionPlate,
        CarroPro_PlateConnectorRS_TYC8V3RS = DiagonalTractionPlate,
        TractionConnectorWithGap_RTCS75 = HoldDownWithGap
    }

    /// <summary>
    /// A product of the catalogue.
    /// </summary>
    public class CatalogItem
    {
        public string LocalizedName { get; set; }

        public string Code { get; set; }

        public string Producer { get; set; }
    }

    /// <summary>
    /// A nail, screw or staple; the class tells the kind.
    /// </summary>
    public class Connector : CatalogItem
    {
    }

    public class PlatesScrewConnector : Connector
    {
    }

    public class TotalThreadScrew : Connector
    {
    }

    public class PartialThreadScrew : Connector
    {
    }

    public class SmoothNailConnector : Connector
    {
    }

    public class RingNailConnector : Connector
    {
    }

    public class AnkerNailConnector : Connector
    {
    }

    public class StapleConnector : Connector
    {
    }

    /// <summary>
    /// A hold-down or traction plate; counts are per piece, "NO" in Washer means none.
    /// </summary>
    public class HoldDown : CatalogItem
    {
        public int NailCount { get; set; }

        public int NailCountHorizontal { get; set; }

        public string LocalizedNail { get; set; }

        public string LocalizedAnchor { get; set; }

        public string LocalizedChemicalAnchor { get; set; }

        public string LocalizedBolt { get; set; }

        public string ConnectorCode { get; set; }

        public string ChemicalCode { get; set; }

        public string AnchorCode { get; set; }

        public string BoltCode { get; set; }

        public string Washer { get; set; } = "NO";

        public string WasherCode { get; set; }
    }

    /// <summary>
    /// An angle bracket or shear plate; counts are per piece, "NO" means the part is absent.
    /// </summary>
    public class AngleBracket : CatalogItem
    {
        public string LocalizedNailDescriptor { get; set; }

        public string LocalizedAnchorDescriptor { get; set; }

        public string LocalizedNailHorizontalDescriptor { get; set; }

        public string LocalizedNailVertical { get; set; }

        public string LocalizedNailVertical2 { get; set; }

        public string LocalizedNailHorizontal { get; set; }

        public string LocalizedChemicalAnchor { get; set; }

        public string ConnectorCode { get; set; }

        public string ConnectorCode2 { get; set; }

        public string AnchorCode { get; set; }

        public string ChemicalCode { get; set; }

        public int NailCountVertical { get; set; }

        public int? NailCountVertical2 { get; set; }

        public int NailCountHorizontal { get; set; }

        public int? NailCountHorizontal2 { get; set; }

        public string Washer { get; set; } = "NO";

        public string WasherCode { get; set; }

        public string AcousticProfile { get; set; } = "NO";

        public string AcousticProfileCode { get; set; }
    }

    public class AirtechProfile : CatalogItem
    {
        public string LocalizedAnchor { get; set; }

        public string LocalizedChemicalAnchor { get; set; }

        public string ChemicalCode { get; set; }

        public string AnchorCode { get; set; }
    }

    public class RolledStrapTieInConnection
    {
        public CatalogItem RolledStrapTie { get; set; }

        public Connector Nail { get; set; }

        public int ConnectorPerRow { get; set; }

        public int ConnectorRowsCount { get; set; }
    }

    public class AirtechInConnection
    {
        public AirtechProfile Airtech { get; set; }

        public Connector Nail { get; set; }

        /// <summary>
        /// Nails per metre in each row.
        /// </summary>
        public int ConnectorPerRow { get; set; }

        public int ConnectorRowsCount { get; set; }

        /// <summary>
        /// mm.
        /// </summary>
        public double AnchorSpacing { get; set; }
    }

    public class AngleBracketInConnection
    {
        public AngleBracket AngleBracket { get; set; }
    }

    public class HoldDownInConnection
    {
        public HoldDown HoldDown { get; set; }
    }

    public abstract class Connection
    {
        /// <summary>
        /// True between storeys, false on the foundation.
        /// </summary>
        public bool InterFloor { get; set; }

        /// <summary>
        /// Version of the catalogue the connection elements come from.
        /// </summary>
        public int Version { get; set; }
    }

    /// <summary>
    /// The shear connection along the base of a wall.
    /// </summary>
    public class ShearConnection : Connection
    {
        public ShearAnchorType ShearAnchorType { get; set; }

        public RolledStrapTieInConnection ShearRolledStrapTieInConnection { get; set; }

        public AngleBracketInConnection AngleBracketInConnection { get; set; }

        public AirtechInConnection AirtechInConnection { get; set; }

        /// <summary>
        /// Spacing of the connectors along the wall, mm.
        /// </summary>
        public double Spacing { get; set; }

        /// <summary>
        /// True when connectors are set on both faces of the wall.
        /// </summary>
        public bool BothSides { get; set; }
    }

    /// <summary>
    /// The traction (uplift) connection at both ends of a wall.
    /// </summary>
    public class TractionConnection : Connection
    {
        public TractionAnchorType TractionAnchorType { get; set; }

        public RolledStrapTieInConnection RolledStrapTieInConnection { get; set; }

        public HoldDownInConnection HoldDownInConnection { get; set; }

        public HoldDownInConnection TractionPlateInConnection { get; set; }

        public HoldDownInConnection HoldDownWithGapInConnection { get; set; }

        /// <summary>
        /// Anchors at each wall end.
        /// </summary>
        public int AnchorsNumber { get; set; } = 1;
    }
}
