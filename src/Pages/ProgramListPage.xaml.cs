/*
 * Shows the installed programs in a list with details of the selected one, and starts, edits,
 * exports or opens it. FillProgramList builds one ListBoxItem per package from
 * Helpers.ListPrograms, with the package kept in Tag and its name as content, and restores the
 * selection from a static index that outlives page instances. Selecting an item fills the name,
 * image, description and compatibility warning and enables the action buttons, which act on the
 * package of the selected item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using belvezo.Util;
using belvezo.Properties;

namespace belvezo.Pages
{
	/// <summary>
	/// Interaktionslogik für ProgramListPage.xaml
	/// </summary>
	public partial class ProgramListPage : Page
	{
		/// <summary>
		/// Shared by all instances so a new page reselects the last program; -1 means none yet and
		/// becomes 0 on the first fill, and an index beyond the new list leaves nothing selected.
		/// </summary>
		static int lastSelectedProgram = -1;

		public ProgramListPage()
		{
			InitializeComponent();
			tbProgramDescription.Text = "";
			Localization.LanguageDictionary.Current.OnLanguageChanged += Current_OnLanguageChanged;
		}

		private void Current_OnLanguageChanged(object sender, EventArgs e)
		{
			// Items are relabelled with their package's DefaultName; clearing and restoring the
			// selection reruns SelectionChanged so the detail pane is refreshed too, while
			// lastSelectedProgram is kept because SelectionChanged stores the index only when
			// something is selected.
			foreach (var item in lbPrograms.Items.OfType<ListBoxItem>())
			{
				var pkg = item.Tag as Programs.ProgramPackage;
				if (pkg != null)
					item.Content = pkg.DefaultName;
			}
			var sel = lbPrograms.SelectedItem;
			lbPrograms.SelectedItem = null;
			lbPrograms.SelectedItem = sel;
		}

		string SelectedProgramName
		{
			get
			{
				// Both return null when nothing is selected.
				return (string)((ListBoxItem)lbPrograms?.SelectedItem)?.Content;
			}
		}
		Programs.ProgramPackage SelectedProgramPackage
		{
			get
			{
				return (Programs.ProgramPackage)((ListBoxItem)lbPrograms?.SelectedItem)?.Tag;
			}
		}
		void FillProgramList()
		{
			List<ListBoxItem> lbItems = new List<ListBoxItem>();

			foreach (Programs.ProgramPackage pkg in Helpers.ListPrograms())
			{
				ListBoxItem item = new ListBoxItem();
				item.Content = pkg.DefaultName;
				item.Tag = pkg;
				item.Padding = new Thickness(10);
				// Packages not compatible are still listed, only greyed.
				if (!pkg.IsCompatibleWithThisMeltatro)
					item.Foreground = (Brush)FindResource("Gray06_Brush");
				lbItems.Add(item);
			}

			lbPrograms.ItemsSource = lbItems;
			if (lbPrograms.Items.Count > 0)
			{
				if (lastSelectedProgram == -1)
					lastSelectedProgram = 0;
				if (lastSelectedProgram >= 0 && lastSelectedProgram < lbPrograms.Items.Count)
					lbPrograms.SelectedIndex = lastSelectedProgram;
			}
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			FillProgramList();
		}

		private void btnNewGame_Click(object sender, RoutedEventArgs e)
		{
			lastSelectedProgram = 0;
			NavigationService.Navigate(new ProgramEditorStartPage());
		}

		private void btnReload_Click(object sender, RoutedEventArgs e)
		{
			FillProgramList();
		}

		private void lbPrograms_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var img = SelectedProgramPackage?.Image;

			// Any animated source from the previous selection is cleared before the new image is
			// set.
			XamlAnimatedGif.AnimationBehavior.SetSourceUri(imgProgramImage, null);
			if (lbPrograms.SelectedItem != null)
			{
				lbProgramName.Text = SelectedProgramName;
				lastSelectedProgram = lbPrograms.SelectedIndex;
			}
			// With no image the image area is 0 by 0, and also when reading the size throws
			// InvalidOperationException.
			try
			{
				imgProgramImage.Width = img != null ? img.Width : 0;
				imgProgramImage.Height = img != null ? img.Height : 0;
			}
			catch (InvalidOperationException)
			{
				imgProgramImage.Width = 0;
				imgProgramImage.Height = 0;
			}
			// Animated images play through XamlAnimatedGif from the package's URI and loop
			// forever; others are set as a plain Source.
			if (SelectedProgramPackage?.ImageIsAnimated ?? false)
			{
				XamlAnimatedGif.AnimationBehavior.SetAutoStart(imgProgramImage, true);
				XamlAnimatedGif.AnimationBehavior.SetRepeatBehavior(imgProgramImage, System.Windows.Media.Animation.RepeatBehavior.Forever);
				XamlAnimatedGif.AnimationBehavior.SetSourceUri(imgProgramImage, SelectedProgramPackage?.ImageUri);
			}
			else
			{
				imgProgramImage.Source = img;
			}
			tbProgramDescription.Text = SelectedProgramPackage?.DefaultDescription ?? Localization.LanguageDictionary.Current["Programs:NoDescription"];
			// The warning shows when the package is incompatible and also when nothing is
			// selected.
			brdCompatibilityWarning.Visibility = SelectedProgramPackage?.IsCompatibleWithThisMeltatro ?? false ? Visibility.Collapsed : Visibility.Visible;

			btnStart.IsEnabled = SelectedProgramPackage != null;
			// Only XTWP packages can be edited; btnEdit_Click checks the type again before
			// building the program.
			btnEdit.IsEnabled = SelectedProgramPackage != null && SelectedProgramPackage.ProgramType == "XTWP";
			btnExportToUsb.IsEnabled = SelectedProgramPackage != null;
			btnOpenInExplorer.IsEnabled = SelectedProgramPackage != null;
		}

		private void btnStart_Click(object sender, RoutedEventArgs e)
		{
			var page = new ProgramSimulatorPage(SelectedProgramPackage.FileName);
			NavigationService.Navigate(page);
		}
		
		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			var programPackage = SelectedProgramPackage;
			if (programPackage?.ProgramType == "XTWP")
			{
				var prog = new Programs.XTWProgram(null, programPackage);
				NavigationService.Navigate(new ProgramEditorParameterPage(this, prog));
			}
		}

		private void btnExportToUsb_Click(object sender, RoutedEventArgs e)
		{
			// A null result shows no message; true and false show success or failure.
			bool? result = Helpers.ExportToUsb(btnExportToUsb, new Programs.ProgramPackage[] { SelectedProgramPackage });
			if (result == true)
				MainWindow.Instance.ShowQuickMessage(Localization.LanguageDictionary.Current["Message:GameExportedSuccessfully"], MainWindow.QuickMessageIcon.Good, 2000);
			else if (result == false)
				MainWindow.Instance.ShowQuickMessage(Localization.LanguageDictionary.Current["Error:ExportToUSBDriveFailed"], MainWindow.QuickMessageIcon.Bad, 4000);
		}

		private void btnOpenSettings_Click(object sender, RoutedEventArgs e)
		{
			NavigationService.Navigate(new SettingsPage());
		}

		private void btnOpenInExplorer_Click(object sender, RoutedEventArgs e)
		{
			// Opens the package path through the shell with the explore verb.
			Process.Start(new ProcessStartInfo(SelectedProgramPackage.FileName) { UseShellExecute = true, Verb = "explore" });
		}
	}
}
