/*
 * Start of the program editor. The user picks one or two players on a pair of tabs and then one of
 * three program modes. The chosen mode and player count produce a fresh XTWProgram with its own
 * package and rating, which is passed to the parameter page.
 */
using System;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using belvezo.Controls;
using belvezo.Localization;
using belvezo.Programs;

namespace belvezo.Pages
{
	/// <summary>
	/// Interaction logic for ProgramEditorStartPage.xaml
	/// </summary>
	public partial class ProgramEditorStartPage : Page
	{
		/// <summary>
		/// Read only when a mode button is clicked, so the last tab chosen decides the player
		/// count.
		/// </summary>
		private bool twoPlayers = false;

		public ProgramEditorStartPage()
		{
			InitializeComponent();
		}

		private void ActivateTab(Border tab)
		{
			Border[] tabs = new Border[] {
				brdOnePlayer,
				brdTwoPlayers};
			foreach (Border b in tabs)
			{
				// Hidden rather than Collapsed, so the unselected tab keeps its layout space.
				b.Visibility =
					(b == tab) ?
					Visibility.Visible :
					Visibility.Hidden;
			}
		}

		private XTWProgram CreateProgram(ProgramMode pm)
		{
			MeltaTroProgramRating rating = new MeltaTroProgramRating(null, null);
			ProgramPackage package = new ProgramPackage(rating);
			XTWProgram program = new XTWProgram(null, package);
			// Same mapping as on the save page: a fixed playing time rates by hits, the other
			// modes by time.
			rating.RatingMode = (pm == ProgramMode.ProgramTime) ? RatingMode.Hits : RatingMode.Time;
			program.TwoPlayers = twoPlayers;
			program.ProgramMode = pm;
			return program;
		}

		private void btnGivenTargets_Click(object sender, RoutedEventArgs e)
		{
			NavigationService.Navigate(new ProgramEditorParameterPage(this, CreateProgram(ProgramMode.FixedTargets)));
		}

		private void btnGivenNumberOfTargets_Click(object sender, RoutedEventArgs e)
		{
			NavigationService.Navigate(new ProgramEditorParameterPage(this, CreateProgram(ProgramMode.RandomTargets)));
		}

		private void btnGivenPlayingTime_Click(object sender, RoutedEventArgs e)
		{
			NavigationService.Navigate(new ProgramEditorParameterPage(this, CreateProgram(ProgramMode.ProgramTime)));
		}

		private void navigationBar_BackButtonClicked(object sender, EventArgs e)
		{
			NavigationService.GoBack();
		}

		private void btnOnePlayer_Click(object sender, RoutedEventArgs e)
		{
			twoPlayers = false;
			ActivateTab(brdOnePlayer);
		}

		private void btnTwoPlayers_Click(object sender, RoutedEventArgs e)
		{
			twoPlayers = true;
			ActivateTab(brdTwoPlayers);
		}
	}
}
