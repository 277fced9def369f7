/*
 * Turns option tags embedded in a licence version string into a LicenceOptions flag set.
 */
using System;

namespace Calvarex.Drawer.Main
{
    public static class LicenceOptionsConverter
    {
        private static Tuple<string, LicenceOptions>[] options = new[]
        {
            Tuple.Create("Fnx", LicenceOptions.None),
            Tuple.Create("Boq", LicenceOptions.BillOfQuantities),
        };

        public static LicenceOptions GetOptionMask(string version)
        {
            LicenceOptions options = LicenceOptions.None;
            if (version == null)
                return options;
            foreach (var item in LicenceOptionsConverter.options)
                options |= version.IndexOf(item.Item1) != -1 ? item.Item2 : 0;
            return options;
        }
    }
}
