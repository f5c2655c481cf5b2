/*
 * Edits two groups of user settings: the device model, stored as a default grid width and height,
 * and a list of extra program search paths, stored as one semicolon-joined string. Choosing a
 * model writes the sizes straight into Settings.Default in memory, and path edits live in the list
 * box until SaveSettings copies them over. Only Save persists anything. Going back or unloading
 * the page reloads the stored settings and discards unsaved edits. The enabled state of the Save
 * button serves as the unsaved-changes flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using belvezo.Controls;
using belvezo.Editor;
using belvezo.Localization;
using belvezo.Properties;
using belvezo.Util;
using MessageBox = System.Windows.MessageBox;

namespace belvezo.Pages;

/// <summary>
/// Interaction logic for SettingsPage.xaml
/// </summary>
public partial class SettingsPage : Page
{
    /// <summary>
    /// Unsaved-changes flag kept in the Save button's enabled state, so setting it also enables or
    /// disables that button.
    /// </summary>
    private bool SettingsChanged 
    {
        get { return btnSave.IsEnabled; }
        set { btnSave.IsEnabled = value; }
    }
    public SettingsPage()
    {
        InitializeComponent();
    }


    /// <summary>
    /// Each item carries its enum value in Tag, which cbMeltatroModel_SelectionChanged casts back.
    /// The item order sets the indexes that LoadSettings selects.
    /// </summary>
    private void FillMeltatroModels()
    {
        cbMeltatroModel.Items.Clear();
        foreach (MeltaTroModel model in Helpers.AllMeltaTroModels())
        {
            cbMeltatroModel.Items.Add(new ComboBoxItem()
            {
                Content = model.GetDescription(),
                Tag = model // Speichert das Enum im Tag
            });
        }
    }

    private void LoadSettings()
    {
        // Reload drops any in-memory changes left over from earlier edits before the controls are
        // filled.
        Properties.Settings.Default.Reload();

        // MeltaTro-Model einstellen
        FillMeltatroModels();
        int width = Settings.Default.DefaultMeltaTroWidth;
        int height = Settings.Default.DefaultMeltaTroHeight;
        // These size pairs must stay in the same order as the models listed by AllMeltaTroModels and
        // in step with SetMeltatroModel. A size with no match falls back to index 2.
        if (width == 4 && height == 4)
        {
            // Setting SelectedIndex raises SelectionChanged, which calls SetMeltatroModel and marks
            // the page changed. SettingsChanged is therefore cleared only at the end.
            cbMeltatroModel.SelectedIndex = 0;
        }
        else if (width == 8 && height == 4)
        {
            cbMeltatroModel.SelectedIndex = 1;
        }
        else if (width == 8 && height == 8)
        {
            cbMeltatroModel.SelectedIndex = 2;
        }
        else if (width == 6 && height == 6)
        {
            cbMeltatroModel.SelectedIndex = 3;
        }
        else if (width == 12 && height == 6)
        {
            cbMeltatroModel.SelectedIndex = 4;
        }
        else if (width == 18 && height == 6)
        {
            cbMeltatroModel.SelectedIndex = 5;
        }
        else if (width == 12 && height == 12)
        {
            cbMeltatroModel.SelectedIndex = 6;
        }
        else
        {
            cbMeltatroModel.SelectedIndex = 2; // Default: MeltaTro 8x8
        }

        // Liste der Pfade einfügen
        string dirList = Settings.Default.AdditionalProgramSearchPath;
        // A null setting yields no paths; empty pieces are dropped, so "a;;b" gives "a" and "b",
        // but whitespace-only pieces are kept here.
        string[] dirs = dirList?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
        lbSearchPaths.Items.Clear();
        foreach (string dir in dirs)
        {
            lbSearchPaths.Items.Add(dir);
        }


        // Noch nix geändert:
        SettingsChanged = false;
    }

    /// <summary>
    /// Writes the sizes for the model into the in-memory settings right away; they are only
    /// persisted by Save. An unlisted model falls back to 8 by 8.
    /// </summary>
    private void SetMeltatroModel(MeltaTroModel model)
    {
        switch (model)
        {
            case MeltaTroModel.belveZo16:
                Settings.Default.DefaultMeltaTroWidth = 4;
                Settings.Default.DefaultMeltaTroHeight = 4;
                break;
            case MeltaTroModel.belveZo32:
                Settings.Default.DefaultMeltaTroWidth = 8;
                Settings.Default.DefaultMeltaTroHeight = 4;
                break;
            case MeltaTroModel.belveZo64:
                Settings.Default.DefaultMeltaTroWidth = 8;
                Settings.Default.DefaultMeltaTroHeight = 8;
                break;
            case MeltaTroModel.meltatroPlusD1:
                Settings.Default.DefaultMeltaTroWidth = 6;
                Settings.Default.DefaultMeltaTroHeight = 6;
                break;
            case MeltaTroModel.meltatroPlusD2:
                Settings.Default.DefaultMeltaTroWidth = 12;
                Settings.Default.DefaultMeltaTroHeight = 6;
                break;
            case MeltaTroModel.meltatroPlusD3:
                Settings.Default.DefaultMeltaTroWidth = 18;
                Settings.Default.DefaultMeltaTroHeight = 6;
                break;
            case MeltaTroModel.meltatroPlusD4:
                Settings.Default.DefaultMeltaTroWidth = 12;
                Settings.Default.DefaultMeltaTroHeight = 12;
                break;
            default:
                Settings.Default.DefaultMeltaTroWidth = 8;
                Settings.Default.DefaultMeltaTroHeight = 8;
                break;
        }

        SettingsChanged = true;
    }

    /// <summary>
    /// Keeps the non-blank list entries and joins them with semicolons: "C:\a", " ", "D:\b" becomes
    /// "C:\a;D:\b". The Count check is needed because Aggregate without a seed throws on an empty
    /// sequence, so an empty list stores "".
    /// </summary>
    private void SaveSettings()
    {
        var paths = new List<string>();
        foreach (string path in lbSearchPaths.Items)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                paths.Add(path);
            }
        }
        if (paths.Count > 0)
        {
            Properties.Settings.Default.AdditionalProgramSearchPath = paths.Aggregate((acc, e) =>
                string.IsNullOrWhiteSpace(acc) ? e : acc + ";" + e
            );
        }
        else
        {
            Properties.Settings.Default.AdditionalProgramSearchPath = "";
        }

        try
        {
            // Save persists every in-memory setting, including the width and height written
            // earlier by SetMeltatroModel; success shows a quick message for 2000 ms.
            Settings.Default.Save();
            MainWindow.Instance.ShowQuickMessage(LanguageDictionary.Current["Message:SettingsSavedSuccessfully"], MainWindow.QuickMessageIcon.Good, 2000);
        }
        catch (Exception ex)
        {
            App.ShowExceptionTrace("SaveSettings", ex);
        }

    }
    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        LoadSettings();
    }

    private void navigationBar_BackButtonClicked(object sender, EventArgs e)
    {
        // The page is left with the settings restored to their stored values, so any sizes written
        // by SetMeltatroModel without a Save are lost.
        Settings.Default.Reload(); // Einstellungen wieder zurücksetzen
        NavigationService.GoBack();
    }

    private void cbMeltatroModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only a selected item's Tag is read, so clearing the selection changes nothing.
        if (cbMeltatroModel.SelectedItem != null)
        {
            MeltaTroModel model = (MeltaTroModel)((ComboBoxItem)cbMeltatroModel.SelectedItem).Tag;
            SetMeltatroModel(model);
        }
    }

    private void btnAddPath_Click(object sender, RoutedEventArgs e)
    {
        // The folder browser starts at My Computer. A chosen path is appended without a duplicate
        // check.
        System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
        fbd.RootFolder = Environment.SpecialFolder.MyComputer;
        if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            lbSearchPaths.Items.Add(fbd.SelectedPath);
            SettingsChanged = true;
        }
    }

    private void btnRemovePath_Click(object sender, RoutedEventArgs e)
    {
        // Without a selected entry, nothing is removed and the page is not marked changed.
        if (lbSearchPaths.SelectedIndex >= 0)
        {
            lbSearchPaths.Items.RemoveAt(lbSearchPaths.SelectedIndex);
            SettingsChanged = true;
        }
    }
    private void btnClearAllPaths_Click(object sender, RoutedEventArgs e)
    {
        lbSearchPaths.Items.Clear();
        SettingsChanged = true;
    }


    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
        SaveSettings();
        btnSave.IsEnabled = false;
    }


    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        // After a successful Save this reload yields the saved values; otherwise it discards the
        // unsaved model sizes.
        Properties.Settings.Default.Reload();
    }
}
