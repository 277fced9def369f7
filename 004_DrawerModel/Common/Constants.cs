/*
 * Factor that converts millimetres to metres: 250 mm times it gives 0.25 m.
 */
namespace CalvaRex.Common
{
    public static class Constants
    {
        public const double MmToMeter = 0.001;
    }
}
