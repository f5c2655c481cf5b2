/*
 * Edits and exports the slot list of a starter program package tagged "touch_and_go", where each
 * indexed slot names another program package by its folder name. On load the page fills the
 * program list and the starter combo box, and selecting a starter reads its definition file and
 * builds one slot item per index. The shared programs field, refilled by FillProgramList, is what
 * slot folder names are resolved against, so it must be filled before any definition is displayed.
 * Saving writes the slots back as XML, and export bundles a temporary copy of the starter with the
 * newest definition file and all slot packages for a USB drive.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using belvezo.Controls;
using belvezo.Localization;
using belvezo.Programs;
using belvezo.Util;

namespace belvezo.Pages
{
    /// <summary>
    /// Interaktionslogik für TouchAndGoPage.xaml
    /// </summary>
    public partial class TouchAndGoPage : Page
    {
        public TouchAndGoPage()
        {
            InitializeComponent();
            LanguageDictionary.Current.OnLanguageChanged += Current_OnLanguageChanged;
        }

        /// <summary>
        /// Rebuilds the program list and then re-selects the current starter so that its slot list
        /// and description are built again after a language change.
        /// </summary>
        private void Current_OnLanguageChanged(object sender, EventArgs e)
        {
            FillProgramList();
            cbStarter.Items.Refresh();
            var selectedItem = cbStarter.SelectedItem;
            // Setting the same item again would not raise SelectionChanged, so the selection is
            // cleared first and then restored to force cbStarter_SelectionChanged to run.
            cbStarter.SelectedItem = null;
            cbStarter.SelectedItem = selectedItem;
        }

        /// <summary>
        /// True when no slot has a package assigned, including when the list has no slots at all.
        /// </summary>
        private bool IsDefinitionEmpty
        {
            get
            {
                bool isEmpty = true;
                foreach (TouchAndGoListBoxItem item in lbTouchAndGoPrograms.Items)
                    if (item.Content != null)
                        isEmpty = false;
                return isEmpty;
            }
        }

        /// <summary>
        /// Packages from the last Helpers.ListPrograms call; FillTouchAndGoList looks up slot
        /// packages here by folder name.
        /// </summary>
        List<ProgramPackage> programs = new List<ProgramPackage>();

        /// <summary>
        /// Returns slot index to package folder name, or an empty dictionary when no candidate file
        /// exists; only the first existing candidate is read.
        /// </summary>
        private Dictionary<string, string> LoadTouchAndGoDefinition(ProgramPackage pkg)
        {
            var dict = new Dictionary<string, string>();
            var possiblePaths = new List<string>
            {
                System.IO.Path.Combine(pkg.FileName, "TouchAndGo.xml"),
                System.IO.Path.Combine(pkg.FileName, "TouchAndGo.tmpl"),
            };
            
            // When the starter's own folder is read-only, a saved copy under the app data
            // directory (named after the starter's folder) takes priority over the installed XML
            // and the .tmpl template.
            if (!Helpers.IsDirectoryWritable(System.IO.Path.GetFullPath(pkg.FileName)))
            {
                possiblePaths.Insert(0, System.IO.Path.Combine(App.AppDataProgramDirectory, System.IO.Path.GetFileName(pkg.FileName), "TouchAndGo.xml"));
            }

            foreach (var path in possiblePaths)
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    // Program elements without an Index attribute are skipped; a missing
                    // ProgramPackage attribute maps to an empty string, meaning an empty slot.
                    foreach (XmlNode child in doc.DocumentElement.GetElementsByTagName("Program").Cast<XmlNode>().Where(n => n.Attributes["Index"] != null))
                    {
                        try
                        {
                            // A repeated Index makes Add throw, which is swallowed, so the first
                            // entry for that index is kept, e.g. Index "2" listed twice keeps the
                            // first package name.
                            dict.Add(child.Attributes["Index"].Value, child.Attributes["ProgramPackage"]?.Value ?? "");
                        }
                        catch { }
                    }

                    break;
                }

            return dict;
        }

        /// <summary>
        /// Writes one Program element per slot that has an index, either next to the selected
        /// starter or under the app data directory, choosing the same location
        /// LoadTouchAndGoDefinition checks first.
        /// </summary>
        private void SaveTouchAndGoDefinition()
        {
            XmlDocument xml = new XmlDocument();
            var prog = cbStarter.SelectedItem as ProgramPackage;

            xml.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<TouchAndGo>" +
                "</TouchAndGo>");

            foreach (TouchAndGoListBoxItem li in lbTouchAndGoPrograms.Items)
            {
                if (!string.IsNullOrEmpty(li.ProgramNumber))
                {
                    XmlNode node = xml.CreateElement("Program");
                    node.Attributes.Append(xml.CreateAttribute("Index"));
                    node.Attributes.Append(xml.CreateAttribute("ProgramPackage"));
                    node.Attributes["Index"].Value = li.ProgramNumber;
                    // A slot with no package keeps an empty ProgramPackage attribute, which
                    // loading reads back as an empty slot.
                    if (li.Content != null)
                        node.Attributes["ProgramPackage"].Value = System.IO.Path.GetFileName(li.Content.FileName);
                    xml.DocumentElement.AppendChild(node);
                }
            }

            try
            {
                // A read-only starter folder sends the file to app data, creating the folder named
                // after the starter folder if needed; any failure is reported through
                // App.ShowExceptionTrace instead of the success message.
                if (!Helpers.IsDirectoryWritable(System.IO.Path.GetFullPath(prog.FileName)))
                {
                    var dir = Directory.CreateDirectory(System.IO.Path.Combine(App.AppDataProgramDirectory, System.IO.Path.GetFileName(prog.FileName)));
                    xml.Save(System.IO.Path.Combine(dir.FullName, "TouchAndGo.xml"));
                }
                else
                {
                    xml.Save(System.IO.Path.Combine(prog.FileName, "TouchAndGo.xml"));
                }

                MainWindow.Instance.ShowQuickMessage(LanguageDictionary.Current["Message:TouchAndGoSettingsSavedSuccessfully"], MainWindow.QuickMessageIcon.Good, 1000);
            }
            catch(Exception ex)
            {
                App.ShowExceptionTrace("SaveTouchAndGoDefinition", ex);
            }
        }

        /// <summary>
        /// Replaces both the shared programs field and the left list's items with the current
        /// result of Helpers.ListPrograms.
        /// </summary>
        private void FillProgramList()
        {
            List<ListBoxItem> items = new List<ListBoxItem>();
            programs = Helpers.ListPrograms();
            foreach (var pkg in programs)
            {
                var item = new DragableProgramListBoxItem();
                item.Content = pkg;
                items.Add(item);
            }

            lbPrograms.ItemsSource = items;
        }

        /// <summary>
        /// Reads lbPrograms, so FillProgramList must run first; only packages carrying the
        /// touch_and_go tag become starters.
        /// </summary>
        private void FillTouchAndGoStarterList()
        {
            cbStarter.Items.Clear();
            foreach (DragableProgramListBoxItem li in lbPrograms.Items)
            {
                if (li.Content.Tags.Contains(TagList.Instance["touch_and_go"]))
                    cbStarter.Items.Add(li.Content);
            }
            // Selecting the first starter raises SelectionChanged, which loads and shows its
            // definition.
            if (cbStarter.Items.Count > 0)
                cbStarter.SelectedIndex = 0;
        }

        private void FillTouchAndGoList(Dictionary<string, string> pdefs)
        {
            List<TouchAndGoListBoxItem> items = new List<TouchAndGoListBoxItem>();

            foreach (var pdef in pdefs.Keys)
            {
                TouchAndGoListBoxItem item = new TouchAndGoListBoxItem(pdef);
                item.Padding = new Thickness(4);
                item.Margin = new Thickness(0, 0, 0, 4);
                if (!string.IsNullOrEmpty(pdefs[pdef]))
                {
                    string pkgFileName = pdefs[pdef];
                    // Matches the stored folder name against each package's folder name; with no
                    // match the slot gets null content and shows as empty.
                    ProgramPackage pkg = programs.Where(p => Path.GetFileName(p.FileName) == pkgFileName).FirstOrDefault();
                    item.Content = pkg;
                }
                items.Add(item);
            }

            lbTouchAndGoPrograms.ItemsSource = items;
        }

        private void NavigationBar_BackButtonClicked(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            FillProgramList();
            FillTouchAndGoStarterList();
        }

        /// <summary>
        /// Loads the selected starter's definition and shows its slots, description and picture; a
        /// null selection, as during the language refresh, leaves the display unchanged.
        /// </summary>
        private void cbStarter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbStarter.SelectedItem != null)
            {
                var pkg = cbStarter.SelectedItem as ProgramPackage;
                var pdefs = LoadTouchAndGoDefinition(pkg);
                FillTouchAndGoList(pdefs);
                tbStarterDescription.Text = pkg.DefaultDescription;

                imgProgramPicture.Source = pkg.Image;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (IsDefinitionEmpty)
            {
                // Asks before saving a definition with no assigned packages; the default answer is
                // No.
                if (MessageBox.Show("Die Touch&Go Definition ist leer. Soll die Definition wirklich gespeichert werden?", "Frage", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    SaveTouchAndGoDefinition();
            }

            else
                SaveTouchAndGoDefinition();
        }

        private void btnExportToUsb_Click(object sender, RoutedEventArgs e)
        {
            // Without an installed starter there is no definition to export.
            if (cbStarter.SelectedItem == null)
            {
                MainWindow.Instance.ShowQuickMessage(LanguageDictionary.Current["TouchAndGoPage:ExportFailedDueToMissingDefinitionFile"], MainWindow.QuickMessageIcon.Bad, 3000);
                return;
            }
            // Saves first so the exported definition reflects the current slots; this can show the
            // empty-definition question.
            btnSave_Click(sender, e);
            List<ProgramPackage> pkgs = new List<ProgramPackage>();
            string tempDir = Path.Combine(Path.GetTempPath(), "belvezo", "TouchAndGo.pkg");
            var starter = cbStarter.SelectedItem as ProgramPackage;

            FileInfo programDefinitionFile = null;
            FileInfo programDefinitionFileInstalled = new FileInfo(Path.Combine(starter.FileName, "TouchAndGo.xml"));
            FileInfo programDefinitionFileLocal = new FileInfo(Path.Combine(App.AppDataProgramDirectory, Path.GetFileName(starter.FileName), "TouchAndGo.xml"));

            if (programDefinitionFileInstalled.Exists && programDefinitionFileLocal.Exists)
            {
                // When both the installed and the app data definition exist, the one written more
                // recently is exported.
                programDefinitionFile = programDefinitionFileInstalled.LastWriteTime > programDefinitionFileLocal.LastWriteTime ? programDefinitionFileInstalled : programDefinitionFileLocal;
            }
            else if (programDefinitionFileInstalled.Exists)
            {
                programDefinitionFile = programDefinitionFileInstalled;
            }
            else if (programDefinitionFileLocal.Exists)
            {
                programDefinitionFile = programDefinitionFileLocal;
            }

            if (programDefinitionFile == null)
            {
                MainWindow.Instance.ShowQuickMessage(LanguageDictionary.Current["TouchAndGoPage:ExportFailedDueToMissingDefinitionFile"], MainWindow.QuickMessageIcon.Bad, 3000);
                return;
            }

            // Any leftover temporary package is removed so the copy starts from the starter's
            // current files.
            if (Directory.Exists(tempDir))
                Directory.Delete(tempDir, true);
            Helpers.CopyDirectory(starter.FileName, tempDir);
            // The chosen definition overwrites the copied one, so the temporary starter carries
            // the newest slot list.
            File.Copy(programDefinitionFile.FullName, Path.Combine(tempDir, programDefinitionFile.Name), true);

            ProgramPackage pkg = new ProgramPackage(tempDir, starter.ProgramRating);
            pkgs.Add(pkg);
            // Every slot's content is added after the starter, in slot list order.
            foreach (TouchAndGoListBoxItem li in lbTouchAndGoPrograms.Items)
                pkgs.Add(li.Content);

            bool? res = Helpers.ExportToUsb(btnExportToUsb, pkgs.ToArray());
            // A null result produces no message; true and false show success or failure.
            if (res.HasValue)
            {
                if (res.Value)
                    MainWindow.Instance.ShowQuickMessage(LanguageDictionary.Current["Message:TouchAndGoSettingsExportedSuccessfully"], MainWindow.QuickMessageIcon.Good, 2000);
                else
                    MainWindow.Instance.ShowQuickMessage(LanguageDictionary.Current["Error:ExportToUSBDriveFailed"], MainWindow.QuickMessageIcon.Bad, 4000);
            }

            // The temporary starter copy is removed after the export call returns.
            Directory.Delete(tempDir, true);
        }
    }
}
