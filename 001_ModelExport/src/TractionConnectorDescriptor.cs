/*
 * Builds the drawing-legend entry for one traction connection: a title and a three-paragraph
 * description taken from the traction anchor type and localized resource strings. The constructor
 * runs two switches over TractionAnchorType, one for the anchor name and detail line and one for
 * the title, and then joins the parts with DXF paragraph breaks. All hold-down and traction plate
 * kinds fill the same DxfHDDescription format from different sub-objects of the connection. Layer
 * is left unset, and equality and hashing depend only on the generated text.
 */
using System;
using netDxf.Tables;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Data;

namespace ModelExport
{
    /// <summary>
    /// Класс, описывающий легенду точки крепления продольной сдвиговой связи
    /// </summary>
    public class TractionConnectorDescriptor : IConnectorDescriptor
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="TractionConnectorDescriptor"/>
        /// </summary>
        /// <param name="connection">Связь - соединение</param>
        public TractionConnectorDescriptor(TractionConnection connection)
        {
            // Only the traction header, the anchor label and the computed name and description go
            // into the legend text.
            string tractionAnchorDxf = Strings.DxfTractionAnchor;
            string anchor = Strings.DxfAnchor;
            string tractionAnchorName;
            string description = string.Empty;
            // Connection keeps the source connection, but it plays no part in equality or hashing.
            Connection = connection;
            // Every handled case sets tractionAnchorName and unknown values throw, so each new
            // TractionAnchorType needs a case here and also in the title switch.
            switch (connection.TractionAnchorType)
            {
                case TractionAnchorType.RolledStrapTie:
                    tractionAnchorName = connection.RolledStrapTieInConnection.RolledStrapTie.LocalizedName;
                    // Strap ties report the total connector count, per row times rows (3 per row
                    // in 2 rows gives 6), followed by the nail name.
                    description = string.Format(Strings.DxfTractionRolledStrapTieDescription, connection.RolledStrapTieInConnection.ConnectorPerRow * connection.RolledStrapTieInConnection.ConnectorRowsCount, connection.RolledStrapTieInConnection.Nail.LocalizedName);
                    break;
                // Single and double hold-downs share this branch, so their descriptions differ
                // only through the hold-down data; the title switch tells them apart.
                case TractionAnchorType.SingleHoldDown:
                case TractionAnchorType.DoubleHoldDown:
                    tractionAnchorName = connection.HoldDownInConnection.HoldDown.LocalizedName;
                    // hd is declared in this switch section but is in scope for the whole switch
                    // block, which is why the HoldDownWithGap case assigns it without redeclaring
                    // it.
                    string hd = connection.InterFloor ? Strings.DxfHdHorizontalConnection1 : Strings.DxfHdHorizontalConnection2;
                    // The format arguments, in order, are the nail count, the nail text, the
                    // horizontal connection text, the horizontal nail count and the anchor text.
                    description = string.Format(Strings.DxfHDDescription, connection.HoldDownInConnection.HoldDown.NailCount, connection.HoldDownInConnection.HoldDown.LocalizedNail, hd, connection.HoldDownInConnection.HoldDown.NailCountHorizontal, connection.HoldDownInConnection.HoldDown.LocalizedAnchor);
                    break;
                // Traction plates use the same format but always pass DxfHdHorizontalConnection2,
                // whatever InterFloor holds, and they read their data from
                // TractionPlateInConnection.
                case TractionAnchorType.RegularTractionPlate:
                case TractionAnchorType.DiagonalTractionPlate:
                    tractionAnchorName = connection.TractionPlateInConnection.HoldDown.LocalizedName;
                    description = string.Format(Strings.DxfHDDescription, connection.TractionPlateInConnection.HoldDown.NailCount, connection.TractionPlateInConnection.HoldDown.LocalizedNail, Strings.DxfHdHorizontalConnection2, connection.TractionPlateInConnection.HoldDown.NailCountHorizontal, connection.TractionPlateInConnection.HoldDown.LocalizedAnchor);
                    break;
                // Hold-downs with a gap read HoldDownWithGapInConnection but otherwise match the
                // hold-down branch, including the InterFloor choice of horizontal connection text.
                case TractionAnchorType.HoldDownWithGap:
                    tractionAnchorName = connection.HoldDownWithGapInConnection.HoldDown.LocalizedName;
                    hd = connection.InterFloor ? Strings.DxfHdHorizontalConnection1 : Strings.DxfHdHorizontalConnection2;
                    description = string.Format(Strings.DxfHDDescription, connection.HoldDownWithGapInConnection.HoldDown.NailCount, connection.HoldDownWithGapInConnection.HoldDown.LocalizedNail, hd, connection.HoldDownWithGapInConnection.HoldDown.NailCountHorizontal, connection.HoldDownWithGapInConnection.HoldDown.LocalizedAnchor);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The titles separate single, gapped and double hold-downs, while both traction plate
            // kinds share DxfTractionPlate.
            switch (connection.TractionAnchorType)
            {
                case TractionAnchorType.RolledStrapTie:
                    Title = Strings.DxfRolledStrapTie;
                    break;
                case TractionAnchorType.SingleHoldDown:
                    Title = Strings.DxfSingleHoldDown;
                    break;
                case TractionAnchorType.HoldDownWithGap:
                    Title = Strings.DxfSingleHoldDownWithGap;
                    break;
                case TractionAnchorType.DoubleHoldDown:
                    Title = Strings.DxfDoubleHoldDown;
                    break;
                case TractionAnchorType.RegularTractionPlate:
                case TractionAnchorType.DiagonalTractionPlate:
                    Title = Strings.DxfTractionPlate;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The three-paragraph layout matches the shear legend, with \P as the DXF paragraph
            // break, but it opens with the traction header.
            Description = $"{tractionAnchorDxf}\\P{anchor}: \"{tractionAnchorName}\"\\P{description}";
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
        public TractionConnection Connection { get; set; }
        /// <summary>
        /// Определяет эквивалентность указанного объекта текущему.
        /// </summary>
        /// <returns>
        /// Логическое значение "истина" если указанный объект равен текущему, в противном случае - "ложь".
        /// </returns>
        /// <param name="obj">Объект, сравниваемый с текущим</param>
        public override bool Equals(object obj)
        {
            // The type check uses as, so null or any other type is never equal, including a shear
            // descriptor with identical text.
            TractionConnectorDescriptor desc = obj as TractionConnectorDescriptor;
            if (desc == null)
                return false;
            // Equality depends only on the generated Title and Description. GetHashCode uses
            // Description alone, which agrees with this because equal descriptors share it.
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
