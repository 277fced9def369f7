/*
 * Builds the drawing-legend entry for one shear connection: a title and a multi-paragraph
 * description, both taken from the connection's anchor type and localized resource strings. The
 * constructor does all the work in two passes over ShearAnchorType. The first pass picks the
 * anchor name and a formatted detail line. The second pass picks the title, and the parts are then
 * joined with DXF paragraph breaks. Layer is not assigned here, and equality and hashing look only
 * at the generated text, so descriptors built from different connections compare equal whenever
 * their title and description match.
 */
using System;
using netDxf.Tables;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Data;

namespace ModelExport
{
    /// <summary>
    /// Класс, описывающий легенду точки крепления сдвиговой связи
    /// </summary>
    public class ShearConnectorDescriptor : IConnectorDescriptor
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ShearConnectorDescriptor"/>
        /// </summary>
        /// <param name="connection">Связь - соединение</param>
        public ShearConnectorDescriptor(ShearConnection connection)
        {
            // The header and anchor-label strings are read once up front; both end up in the
            // combined Description at the end of the constructor, whatever the anchor type.
            string shearAnchorDxf = Strings.DxfShearAnchor;
            string anchor = Strings.DxfAnchor;
            string anchorName;
            string description = string.Empty;
            Connection = connection;
            // Each handled case must assign anchorName and any other value throws, so a new
            // ShearAnchorType needs a case here and also in the title switch below.
            switch (connection.ShearAnchorType)
            {
                case ShearAnchorType.RolledStrapTie:
                    anchorName = connection.ShearRolledStrapTieInConnection.RolledStrapTie.LocalizedName;
                    // Interfloor strap ties use the DxfSub text as the lower element and base
                    // connections use DxfBaseBeam.
                    string subBeamDxf = connection.InterFloor ? Strings.DxfSub : Strings.DxfBaseBeam;
                    // The first placeholder is the total connector count, per row times rows: 4
                    // per row in 2 rows gives 8.
                    description = string.Format(Strings.DxfRolledStrapTieDescription, connection.ShearRolledStrapTieInConnection.ConnectorPerRow * connection.ShearRolledStrapTieInConnection.ConnectorRowsCount, connection.ShearRolledStrapTieInConnection.Nail.LocalizedName, subBeamDxf);
                    break;
                case ShearAnchorType.AngleBracketOnConcrete:
                    anchorName = connection.AngleBracketInConnection.AngleBracket.LocalizedName;
                    description = string.Format(Strings.DxfAngleBracketOnConcreteDescription, connection.AngleBracketInConnection.AngleBracket.LocalizedNailDescriptor, connection.AngleBracketInConnection.AngleBracket.LocalizedAnchorDescriptor);
                    break;
                // Both ground shear plate variants read the angle bracket data and reuse the
                // on-concrete description format, so only their title differs from the on-concrete
                // case.
                case ShearAnchorType.GroundShearPlate:
                case ShearAnchorType.GroundShearPlateDouble:
                    anchorName = connection.AngleBracketInConnection.AngleBracket.LocalizedName;
                    description = string.Format(Strings.DxfAngleBracketOnConcreteDescription, connection.AngleBracketInConnection.AngleBracket.LocalizedNailDescriptor, connection.AngleBracketInConnection.AngleBracket.LocalizedAnchorDescriptor);
                    break;
                case ShearAnchorType.AngleBracketOnWood:
                    anchorName = connection.AngleBracketInConnection.AngleBracket.LocalizedName;
                    // Interfloor connections use DxfFloor as the lower element text, and base
                    // connections use DxfBaseBeam.
                    string subFloorDxf = connection.InterFloor ? Strings.DxfFloor : Strings.DxfBaseBeam;
                    description = string.Format(Strings.DxfAngleBracketOnWoodDescription, connection.AngleBracketInConnection.AngleBracket.LocalizedNailDescriptor, connection.AngleBracketInConnection.AngleBracket.LocalizedNailHorizontalDescriptor, subFloorDxf);
                    break;
                case ShearAnchorType.Airtech:
                    anchorName = connection.AirtechInConnection.Airtech.LocalizedName;
                    // The arguments are the total connector count, the nail name, a
                    // spacing-derived value and the anchor text. The spacing value is 10000
                    // divided by AnchorSpacing, rounded up, scaled by 0.1 and printed with one
                    // decimal: a spacing of 300 gives 33.33, the ceiling is 34, and it prints as
                    // 3.4. Because the division is floating-point, a spacing of zero yields
                    // infinity instead of throwing.
                    description = string.Format(Strings.DxfAirtechDescription,
                                                connection.AirtechInConnection.ConnectorPerRow * connection.AirtechInConnection.ConnectorRowsCount,
                                                connection.AirtechInConnection.Nail.LocalizedName,
                                                (Math.Ceiling(10000d / connection.AirtechInConnection.AnchorSpacing) * 0.1).ToString("0.0"),
                                                 connection.AirtechInConnection.Airtech.LocalizedAnchor);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // The title is chosen separately: strap ties and angle brackets on wood get interfloor
            // or base titles, while both ground shear plate variants share one title.
            switch (connection.ShearAnchorType)
            {
                case ShearAnchorType.RolledStrapTie:
                    Title = connection.InterFloor ? Strings.DxfInterfloorRolledStrapTie : Strings.DxfBaseRolledStrapTie;
                    break;
                case ShearAnchorType.AngleBracketOnConcrete:
                    Title = Strings.DxfAngleBracketOnConcrete;
                    break;
                case ShearAnchorType.AngleBracketOnWood:
                    Title = connection.InterFloor ? Strings.DxfInterfloorAngleBracketOnWood : Strings.DxfBaseAngleBracketOnWood;
                    break;
                case ShearAnchorType.GroundShearPlate:
                case ShearAnchorType.GroundShearPlateDouble:
                    Title = Strings.DxfGroundShearPlate;
                    break;
                case ShearAnchorType.Airtech:
                    Title = Strings.DxfAirtech;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // \P is the DXF MText paragraph break, so the legend shows three lines: the shear
            // header, the anchor label with the quoted name, and the detail line.
            Description = $"{shearAnchorDxf}\\P{anchor}: \"{anchorName}\"\\P{description}";
        }

        /// <summary>
        /// Слой чертежа
        /// </summary>
        public Layer Layer { get; set; }

        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Связь - соединение
        /// </summary>
        public ShearConnection Connection { get; set; }
        /// <summary>
        /// Определяет эквивалентность указанного объекта текущему.
        /// </summary>
        /// <returns>
        /// Логическое значение "истина" если указанный объект равен текущему, в противном случае - "ложь".
        /// </returns>
        /// <param name="obj">Объект, сравниваемый с текущим</param>
        public override bool Equals(object obj)
        {
            // Only another ShearConnectorDescriptor can be equal; null or any other type returns
            // false, including a traction descriptor with identical text.
            ShearConnectorDescriptor desc = obj as ShearConnectorDescriptor;
            if (desc == null)
                return false;
            // Connection and Layer are ignored. GetHashCode hashes Description alone, which stays
            // consistent because equal descriptors always share a Description.
            return Title.Equals(desc.Title) && Description.Equals(desc.Description);
        }

        /// <summary>
        /// Служит хэш-функцией по умолчанию.
        /// </summary>
        /// <returns>
        /// Хэш-код для текущего объекта.
        /// </returns>
        public override int GetHashCode() => Description.GetHashCode();
    }
}
