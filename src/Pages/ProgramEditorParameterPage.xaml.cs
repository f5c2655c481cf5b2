/*
 * Shows and edits the numeric and colour parameters of an existing program object, chosen by the
 * program's mode, then moves on to the next editor page. Page_Loaded fills the controls, shows
 * only the rows that fit the mode, and copies the program's current values into them. While it
 * runs, the initialized flag stays false so the change handlers ignore the events that this setup
 * raises. Afterwards, each handler writes its control's value straight into the shared program
 * object. The Next button checks the values for the current mode and then navigates to the target
 * editor or the info page, passing the same program along.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using belvezo.Editor;
using belvezo.Localization;
using belvezo.Programs;
using belvezo.Util;

namespace belvezo.Pages
{
    /// <summary>
    /// Interaktionslogik für ProgramEditorParameterPage.xaml
    /// </summary>
    public partial class ProgramEditorParameterPage : Page
    {
        /// <summary>
        /// Program being edited; every change handler writes into this instance rather than into a
        /// copy, so later pages see the edits.
        /// </summary>
        private XTWProgram program;
        /// <summary>
        /// Guards every change handler; it is false while Page_Loaded fills the controls, so values
        /// set from the program are not written back.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Previous page, used only for the back button's title; it may be null.
        /// </summary>
        private Page sourcePage;

        /// <summary>
        /// The back title is set before the null check on prog, so a null source falls back to the
        /// localized go-back text.
        /// </summary>
        public ProgramEditorParameterPage(Page source, XTWProgram prog)
        {
            this.InitializeComponent();
            this.sourcePage = source;
            this.navigationBar.BackNavigationTitle = source?.Title ?? LanguageDictionary.Current.GetLocalizedText("Navigation:GoBack");
            if (prog == null)
            {
                throw new ArgumentNullException();
            }
            this.program = prog;
            // Keeps the back title in the current language, because the fallback text is looked up
            // again on each language change.
            LanguageDictionary.Current.OnLanguageChanged += Current_OnLanguageChanged;
        }

        private void Current_OnLanguageChanged(object sender, EventArgs e)
        {
            this.navigationBar.BackNavigationTitle = sourcePage?.Title ?? LanguageDictionary.Current.GetLocalizedText("Navigation:GoBack");
        }

        /// <summary>
        /// Loaded can run again when navigation returns to this page, so the list is cleared and
        /// all state is rebuilt from the program each time.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.initialized = false;
            this.cbModelName.Items.Clear();
            foreach(var model in Helpers.AllMeltaTroModels())
            {
                this.cbModelName.Items.Add(model);
            }
            this.cbModelName.SelectedIndex = 0;
            this.cpPlayer1Color.AvailableColors = ProgramEditor.GetStandardColors();
            this.cpPlayer1Color.ShowStandardColors = false;
            this.cpPlayer2Color.AvailableColors = ProgramEditor.GetStandardColors();
            this.cpPlayer2Color.ShowStandardColors = false;
            // FixedTargets shows the model and timeout rows. RandomTargets shows target count,
            // timeout and colours. ProgramTime shows playing time, timeout and colours. Other
            // modes change no visibility.
            switch (this.program.ProgramMode)
            {
                case ProgramMode.FixedTargets:

                    this.lbMeltatroModel.Visibility = Visibility.Visible;
                    this.spMeltatroModel.Visibility = Visibility.Visible;
                    this.lbNumTargets.Visibility = Visibility.Collapsed;
                    this.spNumTargets.Visibility = Visibility.Collapsed;
                    this.lbPlayingTime.Visibility = Visibility.Collapsed;
                    this.spPlayingTime.Visibility = Visibility.Collapsed;
                    this.lbTimeout.Visibility = Visibility.Visible;
                    this.spTimeout.Visibility = Visibility.Visible;
                    this.lbColors.Visibility = Visibility.Collapsed;
                    this.grdColors.Visibility = Visibility.Collapsed;
                    break;

                case ProgramMode.RandomTargets:

                    this.lbMeltatroModel.Visibility = Visibility.Collapsed;
                    this.spMeltatroModel.Visibility = Visibility.Collapsed;
                    this.lbNumTargets.Visibility = Visibility.Visible;
                    this.spNumTargets.Visibility = Visibility.Visible;
                    this.lbPlayingTime.Visibility = Visibility.Collapsed;
                    this.spPlayingTime.Visibility = Visibility.Collapsed;
                    this.lbTimeout.Visibility = Visibility.Visible;
                    this.spTimeout.Visibility = Visibility.Visible;
                    this.lbColors.Visibility = Visibility.Visible;
                    this.grdColors.Visibility = Visibility.Visible;
                    // With one player, the first colour row gets a generic label and every
                    // player-2 control is hidden; with two players, both rows are labelled per
                    // player.
                    if (!this.program.TwoPlayers)
                    {
                        this.lbPlayer1Color.Visibility = Visibility.Visible;
                        this.lbPlayer1Color.Content = "Farbe:";
                        this.lbPlayer2Color.Visibility = Visibility.Collapsed;
                        this.cpPlayer2Color.Visibility = Visibility.Collapsed;
                        this.cbPlayer2RandomColor.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.lbPlayer1Color.Visibility = Visibility.Visible;
                        this.lbPlayer1Color.Content = "Spieler 1:";
                        this.lbPlayer2Color.Visibility = Visibility.Visible;
                        this.cpPlayer2Color.Visibility = Visibility.Visible;
                        this.cbPlayer2RandomColor.Visibility = Visibility.Visible;
                    }
                    break;
                case ProgramMode.ProgramTime:

                    this.lbMeltatroModel.Visibility = Visibility.Collapsed;
                    this.spMeltatroModel.Visibility = Visibility.Collapsed;
                    this.lbNumTargets.Visibility = Visibility.Collapsed;
                    this.spNumTargets.Visibility = Visibility.Collapsed;
                    this.lbPlayingTime.Visibility = Visibility.Visible;
                    this.spPlayingTime.Visibility = Visibility.Visible;
                    this.lbTimeout.Visibility = Visibility.Visible;
                    this.spTimeout.Visibility = Visibility.Visible;
                    this.lbColors.Visibility = Visibility.Visible;
                    this.grdColors.Visibility = Visibility.Visible;
                    if (!this.program.TwoPlayers)
                    {
                        this.lbPlayer1Color.Visibility = Visibility.Visible;
                        this.lbPlayer1Color.Content = "Farbe:";
                        this.lbPlayer2Color.Visibility = Visibility.Collapsed;
                        this.cpPlayer2Color.Visibility = Visibility.Collapsed;
                        this.cbPlayer2RandomColor.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.lbPlayer1Color.Visibility = Visibility.Visible;
                        this.lbPlayer1Color.Content = "Spieler 1:";
                        this.lbPlayer2Color.Visibility = Visibility.Visible;
                        this.cpPlayer2Color.Visibility = Visibility.Visible;
                        this.cbPlayer2RandomColor.Visibility = Visibility.Visible;
                    }
                    break;

            }
            this.cbModelName.SelectedItem = this.program.MeltaTroModel;
            // Timeout is stored in milliseconds but edited in seconds, e.g. 2500 ms shows as 2.5.
            this.udTimeout.Value = this.program.Timeout / 1000.0;
            this.udNumTargets.Value = this.program.RandomTargets;
            this.udPlayingTime.Value = this.program.ProgramTime;
            // A missing colour or any casing of "random" counts as random: the picker is cleared
            // and disabled and the checkbox is ticked. The Checked event this raises is ignored
            // because initialized is still false.
            if (program.PlayerColors[0] == null || program.PlayerColors[0].ToLower() == "random")
            {
                cpPlayer1Color.SelectedColor = null;
                cpPlayer1Color.IsEnabled = false;
                cbPlayer1RandomColor.IsChecked = true;

            }
            else
            {
                cpPlayer1Color.SelectedColor = MeltaTroColors.FromColorString(program.PlayerColors[0]);
                cpPlayer1Color.IsEnabled = true;
                cbPlayer1RandomColor.IsChecked = false;
            }
            // Same rule for player 2, read from the second PlayerColors entry.
            if (program.PlayerColors[1] == null || program.PlayerColors[1].ToLower() == "random")
            {
                cpPlayer2Color.SelectedColor = null;
                cpPlayer2Color.IsEnabled = false;
                cbPlayer2RandomColor.IsChecked = true;

            }
            else
            {
                cpPlayer2Color.SelectedColor = MeltaTroColors.FromColorString(program.PlayerColors[1]);
                cpPlayer2Color.IsEnabled = true;
                cbPlayer2RandomColor.IsChecked = false;
            }
            // From here on, user edits are written into the program.
            this.initialized = true;
        }

        /// <summary>
        /// An empty spinner fails the check, because a lifted comparison of null with 0 is false.
        /// Modes not listed here always pass.
        /// </summary>
        private bool InputsValid()
        {
            switch (this.program.ProgramMode)
            {
                case ProgramMode.RandomTargets:
                    return this.udNumTargets.Value > 0 && this.udTimeout.Value > 0;
                
                case ProgramMode.ProgramTime:
                    return this.udTimeout.Value > 0 && this.udPlayingTime.Value > 0;

                case ProgramMode.FixedTargets:
                    return this.udTimeout.Value > 0;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Invalid input shows a localized error box and stays on the page.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (!InputsValid())
            {
                System.Windows.MessageBox.Show(LanguageDictionary.Current["ProgramEditorParameterPage:ParametersAreInvalid"],
                                LanguageDictionary.Current["Error:Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Only FixedTargets needs the target editor; both other modes go straight to the info
            // page. This page is passed as the source so back navigation returns here.
            switch (this.program.ProgramMode)
            {
                case ProgramMode.FixedTargets:
                    this.NavigationService.Navigate(new ProgramEditorTargetEditorPage(this, this.program));
                    break;

                case ProgramMode.RandomTargets:
                    this.NavigationService.Navigate(new ProgramEditorProgInfoPage(this, this.program));
                    break;
                case ProgramMode.ProgramTime:
                    this.NavigationService.Navigate(new ProgramEditorProgInfoPage(this, this.program));
                    break;
            }

        }

        private void cbModelName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.initialized)
            {
                return;
            }
            // The cast assumes the combo box holds only the MeltaTroModel items added in
            // Page_Loaded.
            this.program.MeltaTroModel = (MeltaTroModel)this.cbModelName.SelectedItem;
        }

        /// <summary>
        /// A cleared spinner yields no value and leaves the program's target count unchanged.
        /// </summary>
        private void udNumTargets_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!this.initialized || !this.udNumTargets.Value.HasValue)
            {
                return;
            }
            this.program.RandomTargets = this.udNumTargets.Value.Value;
        }

        private void udPlayingTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!this.initialized || !this.udPlayingTime.Value.HasValue)
            {
                return;
            }
            // Playing time is copied without unit conversion, unlike Timeout.
            this.program.ProgramTime = this.udPlayingTime.Value.Value;
        }

        private void udTimeout_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!this.initialized || !this.udTimeout.Value.HasValue)
            {
                return;
            }
            // Seconds back to whole milliseconds, e.g. 1.5 becomes 1500; Math.Round uses its
            // default midpoint rule.
            this.program.Timeout = (int)Math.Round(this.udTimeout.Value.Value * 1000.0);
        }

        private void cpPlayer1Color_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            if (!this.initialized)
            {
                return;
            }
            // While the random checkbox is ticked, "random" is stored whatever the picker shows;
            // otherwise the picked colour is turned into the program's colour string.
            this.program.PlayerColors[0] = cbPlayer1RandomColor.IsChecked.Value ? "random" : MeltaTroColors.ToColorString(cpPlayer1Color.SelectedColor.Value);

        }

        private void cpPlayer2Color_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            if (!this.initialized)
            {
                return;
            }
            this.program.PlayerColors[1] = cbPlayer2RandomColor.IsChecked.Value ? "random" : MeltaTroColors.ToColorString(cpPlayer2Color.SelectedColor.Value);
        }

        /// <summary>
        /// Ticking random stores "random" and disables the picker; the picker's last colour stays
        /// visible but is not saved.
        /// </summary>
        private void cbPlayer1RandomColor_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.initialized)
            {
                return;
            }
            this.program.PlayerColors[0] = "random";
            // The enabled state is taken from the checkbox itself, so the picker is disabled
            // exactly while random is on.
            cpPlayer1Color.IsEnabled = !cbPlayer1RandomColor.IsChecked.Value;
        }

        /// <summary>
        /// Unticking random stores the picker's colour if it has one. A picker cleared at load
        /// keeps "random" until the user picks a colour, which then goes through the
        /// SelectedColorChanged handler.
        /// </summary>
        private void cbPlayer1RandomColor_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.initialized)
            {
                return;
            }
            this.program.PlayerColors[0] = !cpPlayer1Color.SelectedColor.HasValue ? "random" : MeltaTroColors.ToColorString(cpPlayer1Color.SelectedColor.Value);
            cpPlayer1Color.IsEnabled = !cbPlayer1RandomColor.IsChecked.Value;
        }

        /// <summary>
        /// Player-2 version of the random-tick handler, writing the second PlayerColors entry.
        /// </summary>
        private void cbPlayer2RandomColor_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.initialized)
            {
                return;
            }
            this.program.PlayerColors[1] = "random";
            cpPlayer2Color.IsEnabled = !cbPlayer2RandomColor.IsChecked.Value;
        }

        /// <summary>
        /// Player-2 version of the untick handler, with the same "random" fallback when no colour
        /// is picked.
        /// </summary>
        private void cbPlayer2RandomColor_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.initialized)
            {
                return;
            }
            this.program.PlayerColors[1] = !cpPlayer2Color.SelectedColor.HasValue ? "random" : MeltaTroColors.ToColorString(cpPlayer2Color.SelectedColor.Value);
            cpPlayer2Color.IsEnabled = !cbPlayer2RandomColor.IsChecked.Value;
        }

        /// <summary>
        /// Goes back through the navigation journal, not explicitly to sourcePage; edits already
        /// made to the program stay in place.
        /// </summary>
        private void NavigationBar_BackButtonClicked(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }
    }
}
