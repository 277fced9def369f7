/*
 * Multi-binding converter that reports whether the item in values[0] is among the collection in
 * values[1]. Each of the four verification view types is tested in turn, and the collection must
 * be an enumerable of that same type. Any other combination yields false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using CalvaRex.Drawer.ViewModel;

namespace Calvarex.Drawer.Main
{
    public class VerificationPassedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Contains uses the element type's default equality, so the result depends on how
            // VerificationView compares instances.
            if (values[0] is VerificationView) //Regular Footing Verification
            {
                var v = values[1] as IEnumerable<VerificationView>;
                if (v == null)
                {
                    return false;
                }

                return v.Contains((VerificationView)values[0]);
            }

            if (values[0] is PillarVerificationView) //Pillar Verificaton
            {
                var v = values[1] as IEnumerable<PillarVerificationView>;
                if (v == null)
                {
                    return false;
                }

                return v.Contains((PillarVerificationView)values[0]);
            }

            if (values[0] is BeamVerificationView) //Beam Verification
            {
                var v = values[1] as IEnumerable<BeamVerificationView>;
                if (v == null)
                {
                    return false;
                }

                return v.Contains((BeamVerificationView)values[0]);
            }

            if (values[0] is FloorVerificationView) //Floor Verification
            {
                var v = values[1] as IEnumerable<FloorVerificationView>;
                if (v == null)
                {
                    return false;
                }

                return v.Contains((FloorVerificationView)values[0]);
            }

            // Reached when values[0] is null or of none of the four types.
            return false;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter only works one way, so bindings using it must not write back.
            throw new NotSupportedException();
        }
    }
}
