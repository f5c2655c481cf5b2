using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using belvezo.Dialogs;
using belvezo.Editor;
using belvezo.Programs;
using belvezo.Properties;

namespace belvezo.Util
{
    public static class Helpers
    {
        /// <summary>
        /// Loads every "*.pkg" folder of the per-user program folder, of the Programs folder beside the program and
        /// of the additional search paths. Missing folders are skipped, and a package that fails to load is left out.
        /// </summary>
        public static List<ProgramPackage> ListPrograms()
        {
            var folders = new List<string>
            {
                App.AppDataProgramDirectory,
                Path.Combine(AppContext.BaseDirectory, "Programs")
            };
            folders.AddRange((Settings.Default.AdditionalProgramSearchPath ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

            var programs = new List<ProgramPackage>();
            foreach (string folder in folders.Where(Directory.Exists))
            {
                foreach (string pkgDir in Directory.GetDirectories(folder, "*.pkg"))
                {
                    try
                    {
                        programs.Add(new ProgramPackage(pkgDir, new MeltaTroProgramRating(null, null)));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("==> Paket {0} nicht geladen: {1}", pkgDir, ex.Message);
                    }
                }
            }
            return programs;
        }

        /// <summary>
        /// Copies the package folders into the Programs folder of a removable drive; with several drives the user
        /// picks one. Returns null when the choice is cancelled, false when there is no drive, too little space or the
        /// copy fails.
        /// </summary>
        public static bool? ExportToUsb(Control sender, ProgramPackage[] packages)
        {
            var drives = DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Removable).ToList();
            if (drives.Count == 0)
                return false;

            DriveInfo drive = drives[0];
            if (drives.Count > 1)
            {
                var dialog = new SelectDriveDialog(drives.ToDictionary(d => d.Name, d => d.VolumeLabel));
                dialog.Owner = Window.GetWindow(sender);
                if (dialog.ShowDialog() != true || dialog.SelectedDrive == null)
                    return null;
                drive = drives.First(d => d.Name == dialog.SelectedDrive);
            }

            try
            {
                var folders = packages.Where(p => p != null).Select(p => p.FileName).ToList();
                long size = folders.Sum(f => new DirectoryInfo(f).EnumerateFiles("*", SearchOption.AllDirectories).Sum(fi => fi.Length));
                if (size > drive.AvailableFreeSpace)
                    return false;

                foreach (string folder in folders)
                    CopyDirectory(folder, Path.Combine(drive.RootDirectory.FullName, "Programs", Path.GetFileName(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar))));
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("==> Export fehlgeschlagen: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Tries to create and delete a file in the folder.
        /// </summary>
        public static bool IsDirectoryWritable(string path)
        {
            try
            {
                string probe = Path.Combine(path, Path.GetRandomFileName());
                using (File.Create(probe, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(source))
                CopyDirectory(dir, Path.Combine(target, Path.GetFileName(dir)));
        }

        public static IEnumerable<MeltaTroModel> AllMeltaTroModels()
        {
            return Enum.GetValues(typeof(MeltaTroModel)).Cast<MeltaTroModel>();
        }

        /// <summary>
        /// The [Description] text of an enum value, else its name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? value.ToString();
        }
    }
}
