/*
 * Writes the load combinations of the configured categories to combinations.csv. The file has one
 * header row of Name, Category and the load names, then one row per combination with its
 * coefficients in the OS default culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CalvaRex.Drawer.ViewModel;
using CalvaRex.Drawer.Localization;
using CalvaRex.Drawer.Model.Algorithm.LoadsCombinations;

namespace ModelExport
{
    public class FoundationCombinationsExport
    {
        private FoundationExportConfig config;
	
        public FoundationCombinationsExport(FoundationExportConfig config)
        {
    	    this.config = config;
        }

        public void WriteToFile(DrawerViewModel vm)
        {
            using (FileStream fs = new FileStream(Path.Combine(config.OutputPath, "combinations.csv"), FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                WriteToStream(vm, fs);
            }
        }

        private void WriteToStream(DrawerViewModel vm, FileStream fs)
        {
            bool headerWritten = false;
            int loadsCount = 0;

            using (StreamWriter sw = new StreamWriter(fs))
            {
                foreach (var c in config.CombinationCategories)
                {
                    // Categories go in config order, and combinations within each category go in
                    // SortingIndex order.
                    foreach (var combination in vm.Analysis.Annotation.GetValue<IEnumerable<LoadCombinationDescriptor>>(vm.ModelProject, c.Label).OrderBy(d => d.SortingIndex))
                    {
                        if (!headerWritten)
                        {
                            headerWritten = true;
                            // The first combination met fixes both the header and the column
                            // count. If there are no combinations at all, the file is left empty.
                            loadsCount = combination.LoadNames.Length;
                            sw.WriteLine(FoundationExportHelper.EncodeToCsvRow(new[] { "Name", "Category" }.Concat(combination.LoadNames).ToArray()));
                        }

                        // Take trims longer coefficient lists to the header width, while shorter
                        // lists leave the row short. Every "Check" is removed from the label, so
                        // "ULSCheck" becomes "ULS".
                        sw.WriteLine(FoundationExportHelper.EncodeToCsvRow(new[] { combination.Name, c.Label.Replace("Check", "") }.Concat(combination.Coefficients.Take(loadsCount).Select(v => v.ToString(LanguageManager.DefaultOSCulture))).ToArray()));
                    }
                }
            }
        }
    }
}
