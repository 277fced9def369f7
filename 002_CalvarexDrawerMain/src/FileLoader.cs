/*
 * Static entry points for opening and creating projects, save commands that only show a notice, a
 * check for unsaved changes, and cleanup of auto-save data. Open resolves a path, asking the user
 * when none is given, and releases the file lock. It forces geometry revalidation, then builds a
 * view model from an IFC import or a project file and applies licence flags. The result is
 * rejected on consistency errors, a newer file version or old connection elements. Each failure
 * shows a message box and returns null. Recovery data lives in recovery.save beside the executable
 * and in a tmp0.bldg entry inside zip project files.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Ionic.Zip;
using Microsoft.Win32;
using ModelExport;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Validators;
using CalvaRex.Drawer.ViewModel;

namespace Calvarex.Drawer.Main
{
    public static class FileLoader
    {
        /// <summary>
        /// Recovery file beside the running assembly. Open keeps it out of the recent-files list,
        /// and ClearAutoSaving deletes it.
        /// </summary>
        private static string temporalFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "recovery.save");
        private static int lastSavedHashCode = 0;

        /// <summary>
        /// Returns null on cancel and on every failure after a message box has been shown, so
        /// callers must check for null before using the result.
        /// </summary>
        public static DrawerViewModel Open(string path = null)
        {
			if (path == null)
			{
                var dialog = new OpenFileDialog { Filter = Strings.ProjectFileFilter };

                // ShowDialog yields false when the user closes the dialog without choosing, which
                // is treated as a cancel rather than an error.
                if (dialog.ShowDialog().Value)
                    path = dialog.FileName;
                else
                    return null; // Operation cancelled
			}

            // An explicit path is checked too, so a path to a missing file also ends with the
            // error box and null.
            if (!File.Exists(path))
            {
                MessageBox.Show(Strings.InvalidProjectFile, Strings.WindowTitle, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return null;
            }

            try
            {
                FileLocker.Release();

                // Geometry validation is forced to recompute so results cached for the previous
                // project are not reused.
                GeometryValidatorProxy.Instance.ForceRecomputation();
                DrawerViewModel result;
                // The extension is lower-cased first, so ".IFC" also takes the import path. IFC
                // models get no file path and skip the annotation reload.
                if (Path.GetExtension(path).ToLower() == ".ifc")
                {
                    IfcImport import = new IfcImport();
                    result = new DrawerViewModel(import.ReadFromFile(path), null);
                }
                else
                {
                    result = new DrawerViewModel(path);
                    result.Analysis.ReloadAnalysisAnnotation();
                }

                // Licence options are bit flags, and each feature is enabled when its bit is set.
                result.SeismicClassificationAnalysis = (CheckLicence.Options & LicenceOptions.SeismicClassification) != 0;
                result.FireAnalysis = (CheckLicence.Options & LicenceOptions.Fire) != 0;
                result.UpdateExpired = CheckLicence.UpdateExpired;

                var validator = new ConsistencyValidator();
                // Only an Error result rejects the project, so lesser findings pass. The
                // validator's text is written to validation.log beside the executable.
                if (validator.Validate(result.ModelProject) == MessageType.Error)
                {
                    MessageBox.Show(Strings.InvalidProjectFile, Strings.ConsistencyError, MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    File.WriteAllText(
                        Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "validation.log"),
                        validator.ToString());
                    return null;
                }

                // Recent files are updated before the version checks below, so a file rejected
                // there still appears in the recent list.
                if (path != temporalFilePath)
                    RecentFileManager.Instance.UpdateRecentFiles(path);

                if (result.ModelProject.FileVersion > Project.FileCurrentVersion)
                {
                    // The file path is cleared before returning null on this path.
                    result.FilePath.Value = null;
                    MessageBox.Show(Strings.RecentVersionFile, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }

                // Projects whose lowest connection-elements version is below 2709 are rejected as
                // inconsistent.
                if (ProjectUpdate.GetMinConnectionElementsVersion(result.ModelProject) < 2709)
                {
                    MessageBox.Show(Strings.InvalidProjectFile, Strings.ConsistencyError, MessageBoxButton.OK, MessageBoxImage.Error);
                    result.FilePath.Value = null;
                    return null;
                }
                
                return result;
            }
            catch (InvalidDataException ex)
            {
                // An InvalidDataException's own message is shown to the user as is.
                MessageBox.Show(ex.Message, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                // Any other exception carrying an "info" entry in its Data has that text written
                // to validation.log before the generic error is shown.
                if (ex.Data.Contains("info"))
                    File.WriteAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "validation.log"), (string)ex.Data["info"]);

                MessageBox.Show(Strings.InvalidProjectFile, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reached only after one of the catch blocks, so failures always end in null.
            return null;
        }

        internal static void Release()
        {
            Serializer.Relase();
        }

        public static DrawerViewModel NewFile()
        {
            GeometryValidatorProxy.Instance.ForceRecomputation();
            // A new file is made by loading the demo project named in the resources from beside
            // the executable.
            return new DrawerViewModel(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Strings.DemoFile));
        }

        public static bool SaveFile(DrawerViewModel project)
        {
            // Nothing is written. A notice is shown and true is returned, so callers proceed as if
            // saving succeeded.
            MessageBox.Show(Strings.NotAvailableInDemo, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            return true;
        }

        public static bool SaveFileAs(DrawerViewModel project)
        {
            MessageBox.Show(Strings.NotAvailableInDemo, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            return true;
        }

        /// <summary>
        /// Compares the view model's current hash with its OriginalHash. A null project, or a hash
        /// equal to -83681535, counts as unmodified.
        /// </summary>
        public static bool CheckHashForModification(DrawerViewModel project)
        {
            if (project == null)
                return false;

            int hash = project.GetHashCode();
            if (hash == -83681535)
                return false;
            else
               return project.OriginalHash != hash;
        }

        /// <summary>
        /// Best effort: every exception is swallowed, so leftover recovery data stays without any
        /// notice. With no project, only the recovery file is removed.
        /// </summary>
        public static void ClearAutoSaving(DrawerViewModel project = null)
        {
            try
            {
                if (File.Exists(temporalFilePath))
                    File.Delete(temporalFilePath);

                string path = project?.FilePath?.Value;
                // Only existing zip archives are opened. The tmp0.bldg entry is removed, and the
                // archive is saved only when that entry was present.
                if (!string.IsNullOrEmpty(path) && File.Exists(path) && ZipFile.IsZipFile(path))
                    using (var zip = new ZipFile(path))
                        if (zip.ContainsEntry("tmp0.bldg"))
                        {
                            zip.RemoveEntry("tmp0.bldg");
                            zip.Save();
                        }
            }
            catch { }
        }

        internal static bool IsNewFormat(string value)
        {
            return Serializer.IsNewFormat(value);
        }
    }
}
