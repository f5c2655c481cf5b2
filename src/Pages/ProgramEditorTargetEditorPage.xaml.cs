/*
 * Lets the user build the ordered list of targets of a program by clicking cells of a lit grid,
 * then writes that list back into the program and goes on to the info page. The list box lbTargets
 * holds the working targets: grid clicks add a target or move the single selected one, and the
 * colour pickers, random checkboxes and Wait/Next radio buttons both shape new targets and edit
 * the selected ones. Page_Loaded sizes the grid and refills the list from the program each time
 * the page loads, and btnNext_Click copies the list back. The busy flag keeps control changes made
 * from code from being written into targets, and RenumberTargets keeps positions in step with list
 * order after each reorder, insert or delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using belvezo.Controls;
using belvezo.Editor;
using belvezo.Localization;
using belvezo.Properties;
using belvezo.Programs;

namespace belvezo.Pages
{
	/// <summary>
	/// Interaktionslogik für ProgramEditorTargetEditorPage.xaml
	/// </summary>
	public partial class ProgramEditorTargetEditorPage : Page
	{
		XTWProgram program;
		/// <summary>
		/// Set by SelectionChanged and read by the next MouseUp on the list, so that a click which
		/// left the selection as it was can be told apart from one that changed it.
		/// </summary>
		bool selectionChanged = false;
		/// <summary>
		/// While true, UpdateTargetColors and UpdateTargetFlags return at once, so setting the
		/// controls from code does not overwrite the selected targets.
		/// </summary>
		bool busy = false;
		Page sourcePage;

		public ProgramEditorTargetEditorPage(Page source, XTWProgram prog)
		{
			sourcePage = source;
			InitializeComponent();
			// The back button shows the source page's title, or a localized default when there is
			// no source; the language handler below repeats this.
			navigationBar.BackNavigationTitle = source?.Title ?? LanguageDictionary.Current.GetLocalizedText("Navigation:GoBack");
			if (prog == null)
				throw new ArgumentNullException();
			program = prog;
			if (program.TwoPlayers)
				lbTargets.Style = (Style)FindResource("TargetListBoxStyle2P");
			LanguageDictionary.Current.OnLanguageChanged += Current_OnLanguageChanged;
		}
		private void Current_OnLanguageChanged(object sender, EventArgs e)
		{
			navigationBar.BackNavigationTitle = sourcePage?.Title ?? LanguageDictionary.Current.GetLocalizedText("Navigation:GoBack");
		}
		string Player1ColorString
		{
			get
			{
				// Random wins over any picked colour, and an empty picker also yields random, so
				// this never returns null.
				if (cbPlayer1RandomColor.IsChecked.Value)
					return "random";
				if (cpPlayer1Color.SelectedColor.HasValue)
					return MeltaTroColors.ToColorString(cpPlayer1Color.SelectedColor.Value);
				return "random";
			}
		}
		string Player2ColorString
		{
			get
			{
				if (cbPlayer2RandomColor.IsChecked.Value)
					return "random";
				if (cpPlayer2Color.SelectedColor.HasValue)
					return MeltaTroColors.ToColorString(cpPlayer2Color.SelectedColor.Value);
				return "random";
			}
		}
		IList SelectedTargets
		{
			get
			{
				return lbTargets.SelectedItems;
			}
		}
		void AddTarget(int x, int y, int index = -1)
		{
			// The position is one past the current count, which is right for an append; callers
			// that insert must run RenumberTargets afterwards. Colours and the Wait/Next flag come
			// from the current controls.
			var z = new XTWPTarget(lbTargets.Items.Count + 1, x, y, Player1ColorString, Player2ColorString, rbWait.IsChecked.Value ? "Wait" : "Next", 0, 0);
			if (index == -1)
				lbTargets.Items.Add(z);
			else
				lbTargets.Items.Insert(index, z);
		}
		void UpdateTargetColors()
		{
			if (busy)
				return;
			// Only selected targets change; with nothing selected this just refreshes the list,
			// which regenerates its views so edited values show.
			foreach (XTWPTarget t in SelectedTargets)
			{
				t.Color[0] = Player1ColorString;
				t.Color[1] = Player2ColorString;
			}
			lbTargets.Items.Refresh();
		}
		void UpdateTargetFlags()
		{
			if (busy)
				return;
			foreach (XTWPTarget t in SelectedTargets)
			{
				t.OnActivate = rbWait.IsChecked.Value ? "Wait" : "Next";
			}
			lbTargets.Items.Refresh();
		}
		void RenumberTargets()
		{
			// Positions are 1-based and follow list order: after removing the second of three
			// targets, the remaining two get 1 and 2.
			int index = 1;
			foreach (object o in lbTargets.Items)
			{
				((XTWPTarget)o).Position = index;
				index++;
			}
			lbTargets.Items.Refresh();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// In two-player programs the grid is half as wide, e.g. belveZo32 is 8 by 4 for one
			// player and 4 by 4 for two.
			switch (program.MeltaTroModel)
			{
				case belvezo.Editor.MeltaTroModel.belveZo16:
					meltatroArea.AreaWidth = program.TwoPlayers ? 2 : 4;
					meltatroArea.AreaHeight = 4;
					break;
				case belvezo.Editor.MeltaTroModel.belveZo32:
					meltatroArea.AreaWidth = program.TwoPlayers ? 4 : 8;
					meltatroArea.AreaHeight = 4;
					break;
				case belvezo.Editor.MeltaTroModel.belveZo64:
					meltatroArea.AreaWidth = program.TwoPlayers ? 4 : 8;
					meltatroArea.AreaHeight = 8;
					break;
				case belvezo.Editor.MeltaTroModel.meltatroPlusD1:
					meltatroArea.AreaWidth = program.TwoPlayers ? 3 : 6;
					meltatroArea.AreaHeight = 6;
					break;
				case belvezo.Editor.MeltaTroModel.meltatroPlusD2:
					meltatroArea.AreaWidth = program.TwoPlayers ? 6 : 12;
					meltatroArea.AreaHeight = 6;
					break;
				case belvezo.Editor.MeltaTroModel.meltatroPlusD3:
					meltatroArea.AreaWidth = program.TwoPlayers ? 9 : 18;
					meltatroArea.AreaHeight = 6;
					break;
				case belvezo.Editor.MeltaTroModel.meltatroPlusD4:
					meltatroArea.AreaWidth = program.TwoPlayers ? 6 : 12;
					meltatroArea.AreaHeight = 12;
					break;
				// Unknown models fall back to the same grid as belveZo64.
				default:
					meltatroArea.AreaWidth = program.TwoPlayers ? 4 : 8;
					meltatroArea.AreaHeight = 8;
					break;
			}

			// Loaded runs again when the page is reached by going back, and the selected targets
			// must keep their colours.
			busy = true;
			cpPlayer1Color.AvailableColors = ProgramEditor.GetStandardColors();
			cpPlayer1Color.ShowStandardColors = false;
			cpPlayer1Color.SelectedColor = cpPlayer1Color.AvailableColors[0].Color;

			cpPlayer2Color.AvailableColors = ProgramEditor.GetStandardColors();
			cpPlayer2Color.ShowStandardColors = false;
			cpPlayer2Color.SelectedColor = cpPlayer2Color.AvailableColors[0].Color;
			busy = false;

			// With one player only the first set of colour controls is used, so the second set is
			// hidden and the first label is replaced by a generic one.
			if (!program.TwoPlayers)
			{
				lbPlayer1Color.Content = "Farbe:";
				lbPlayer2Color.Visibility = Visibility.Hidden;
				cpPlayer2Color.Visibility = Visibility.Hidden;
				cbPlayer2RandomColor.Visibility = Visibility.Hidden;
			}

			// The list is rebuilt from the program on every load, so after returning from the next
			// page it shows what btnNext_Click saved, with positions reset to 1..n.
			lbTargets.Items.Clear();
			foreach (var x in program.Targets)
			{
				x.Position = lbTargets.Items.Count + 1;
				lbTargets.Items.Add(x);
			}
		}

		private void btnNext_Click(object sender, RoutedEventArgs e)
		{
			// An empty list stops here with a message and leaves program.Targets unchanged.
			if (lbTargets.Items.Count == 0)
			{
				MessageBox.Show(LanguageDictionary.Current["ProgramEditorTargetEditorPage:MustHaveAtLeastOneTarget"], LanguageDictionary.Current["Error:Title"], MessageBoxButton.OK, MessageBoxImage.Stop);
				return;
			}
			// program.Targets is replaced by the list in its current order, so reordering here
			// sets the program's sequence.
			program.Targets.Clear();
			foreach (var x in lbTargets.Items)
				program.Targets.Add((XTWPTarget)x);
			NavigationService.Navigate(new ProgramEditorProgInfoPage(this, program));
		}

		private void navigationBar_BackButtonClicked(object sender, EventArgs e)
		{
			NavigationService.GoBack();
		}

		private void meltatroArea_AreaMouseDown(object sender, MeltaTroArea.Position pos)
		{
			// With several targets selected the click is ignored; with one, that target moves to
			// the clicked cell and only it is lit; with none, a new target is appended at the
			// cell.
			if (SelectedTargets.Count > 1)
				return;
			if (SelectedTargets.Count == 1)
			{
				meltatroArea.Clear();
				meltatroArea.LightOn(pos, ((XTWPTarget)SelectedTargets[0]).Player1Color);
				((XTWPTarget)SelectedTargets[0]).Column = pos.Column;
				((XTWPTarget)SelectedTargets[0]).Row = pos.Row;
				lbTargets.Items.Refresh();
				return;
			}
			// In Wait mode the grid is cleared first so only the new cell is lit, and AreaMouseUp
			// clears it again; in Next mode lights build up across clicks.
			if (rbWait.IsChecked.Value)
				meltatroArea.Clear();
			// The cell is lit in player 1's picked colour, or white when no colour is picked.
			meltatroArea.LightOn(pos, cpPlayer1Color.SelectedColor.HasValue ? cpPlayer1Color.SelectedColor.Value : Colors.White);
			AddTarget(pos.Column, pos.Row);
		}

		private void meltatroArea_AreaMouseUp(object sender, MeltaTroArea.Position pos)
		{
			if (rbWait.IsChecked.Value && SelectedTargets.Count == 0)
				meltatroArea.Clear();
		}

		private void cbPlayer1RandomColor_Checked(object sender, RoutedEventArgs e)
		{
			// The picker is usable only while random is off; UpdateTargetColors then applies the
			// new choice to the selected targets.
			cpPlayer1Color.IsEnabled = !cbPlayer1RandomColor.IsChecked.Value;
			UpdateTargetColors();
		}

		private void cbPlayer1RandomColor_Unchecked(object sender, RoutedEventArgs e)
		{
			cpPlayer1Color.IsEnabled = !cbPlayer1RandomColor.IsChecked.Value;
			UpdateTargetColors();
		}

		private void cbPlayer2RandomColor_Checked(object sender, RoutedEventArgs e)
		{
			cpPlayer2Color.IsEnabled = !cbPlayer2RandomColor.IsChecked.Value;
			UpdateTargetColors();
		}

		private void cbPlayer2RandomColor_Unchecked(object sender, RoutedEventArgs e)
		{
			cpPlayer2Color.IsEnabled = !cbPlayer2RandomColor.IsChecked.Value;
			UpdateTargetColors();
		}

		private void lbTargets_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Every selected target is lit, in its player 1 colour.
			meltatroArea.Clear();
			foreach (XTWPTarget t in SelectedTargets)
				meltatroArea.LightOn(t.Column, t.Row, t.Player1Color);
			if (SelectedTargets.Count == 1)
			{
				var t = (XTWPTarget)SelectedTargets[0];
				// For one selected target the controls take its values under busy, so the change
				// handlers they fire do not write back into targets. A Transparent colour is shown
				// as random.
				busy = true;
				cbPlayer1RandomColor.IsChecked = t.Player1Color == Colors.Transparent;
				cbPlayer2RandomColor.IsChecked = t.Player2Color == Colors.Transparent;
				cpPlayer1Color.SelectedColor = t.Player1Color;
				cpPlayer2Color.SelectedColor = t.Player2Color;
				rbWait.IsChecked = t.OnActivate == "Wait";
				rbGoOn.IsChecked = !rbWait.IsChecked;
				busy = false;
			}
			selectionChanged = true;
		}

		private void lbTargets_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Clicking the one selected target again, without a selection change, deselects it.
			if (!selectionChanged && SelectedTargets.Count == 1)
				SelectedTargets.Clear();
			selectionChanged = false;
		}

		private void cpPlayer1Color_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
		{
			UpdateTargetColors();
		}

		private void cpPlayer2Color_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
		{
			UpdateTargetColors();
		}

		private void btnUp_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedTargets.Count == 1)
			{
				// Only a single selection moves, and the first target has no slot above it. After
				// the swap, positions are renumbered and the moved target is reselected at its new
				// index.
				int index = lbTargets.Items.IndexOf(SelectedTargets[0]);
				if (index > 0)
				{
					var t = lbTargets.Items[index - 1];
					lbTargets.Items[index - 1] = lbTargets.Items[index];
					lbTargets.Items[index] = t;
					RenumberTargets();
					lbTargets.SelectedIndex = index - 1;
				}
			}
		}

		private void btnDown_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedTargets.Count == 1)
			{
				int index = lbTargets.Items.IndexOf(SelectedTargets[0]);
				// The last target cannot move down.
				if (index < lbTargets.Items.Count - 1)
				{
					var t = lbTargets.Items[index + 1];
					lbTargets.Items[index + 1] = lbTargets.Items[index];
					lbTargets.Items[index] = t;
					RenumberTargets();
					lbTargets.SelectedIndex = index + 1;
				}
			}
		}

		private void btnInsert_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedTargets.Count == 1)
			{
				// A new target at the same cell, with the current control colours and flag, goes
				// in before the selected one: if the selected one is at index 2 (position 3), the
				// new one takes position 3 and the selected one becomes 4.
				int index = lbTargets.Items.IndexOf(SelectedTargets[0]);
				var i = (XTWPTarget)SelectedTargets[0];
				AddTarget(i.Column, i.Row, index);
				RenumberTargets();
			}
		}

		private void btnDeleteOne_Click(object sender, RoutedEventArgs e)
		{
			// The selection is copied first because removing items changes SelectedItems, which
			// cannot be enumerated while it changes.
			List<XTWPTarget> toRemove = new List<XTWPTarget>();
			foreach (var x in SelectedTargets)
				toRemove.Add((XTWPTarget)x);
			foreach (var x in toRemove)
				lbTargets.Items.Remove(x);
			RenumberTargets();
		}

		private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
		{
			// Clearing everything leaves nothing to renumber.
			if (MessageBox.Show("Wirklich alle definierten Ziele löschen?", "Frage", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				lbTargets.Items.Clear();
		}

		private void rbWait_Checked(object sender, RoutedEventArgs e)
		{
			// Both radio buttons apply the Wait/Next flag to the selected targets; only Checked is
			// handled, and UpdateTargetFlags reads rbWait alone.
			UpdateTargetFlags();
		}

		private void rbGoOn_Checked(object sender, RoutedEventArgs e)
		{
			UpdateTargetFlags();
		}
	}
}
