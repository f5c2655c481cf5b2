/*
 * Hosts the frame that shows the game list, touch-and-go and settings pages, plus a timed
 * quick-message banner and a language picker. The constructor publishes the window through the
 * static Instance, starts the banner timer's hide handler, fills the language box and opens the
 * game list. Every navigation creates a new page object, so no page state carries over between
 * visits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using belvezo.Localization;
using belvezo.Pages;

namespace belvezo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public enum QuickMessageIcon { Good, Bad }

        public static MainWindow Instance { get; private set; }

        private readonly DispatcherTimer quickMessageTimer = new DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            // The handler stops the timer before hiding the banner, so each message hides once
            // instead of the timer firing again.
            quickMessageTimer.Tick += (s, e) =>
            {
                quickMessageTimer.Stop();
                brdQuickMessage.Visibility = Visibility.Collapsed;
            };
            cbLanguage.ItemsSource = LanguageDictionary.Current.AvailableLanguages;
            cbLanguage.SelectedItem = LanguageDictionary.Current.CurrentLanguage;
            // Wired after the initial selection, so opening the window does not save a language.
            cbLanguage.SelectionChanged += cbLanguage_SelectionChanged;
            GoHome();
        }

        /// <summary>
        /// Shows the text with a ✔ or ✖ mark for the given time.
        /// </summary>
        public void ShowQuickMessage(string text, QuickMessageIcon icon, int milliseconds)
        {
            tbQuickMessageIcon.Text = icon == QuickMessageIcon.Good ? "✔" : "✖";
            tbQuickMessageIcon.Foreground = icon == QuickMessageIcon.Good ? Brushes.Green : Brushes.Red;
            tbQuickMessage.Text = text;
            brdQuickMessage.Visibility = Visibility.Visible;
            // Stopping before setting the interval restarts the countdown, so a newer message gets
            // its full time: a 3000 ms message shown 2000 ms into a 5000 ms one stays 3000 ms.
            quickMessageTimer.Stop();
            quickMessageTimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            quickMessageTimer.Start();
        }

        /// <summary>
        /// Brings the frame back to a freshly filled game list.
        /// </summary>
        public void GoHome()
        {
            // A new ProgramListPage on every call, so the list is built again rather than taken
            // from frame history.
            frame.Navigate(new ProgramListPage());
        }

        private void btnGameList_Click(object sender, RoutedEventArgs e)
        {
            GoHome();
        }

        private void btnTouchAndGo_Click(object sender, RoutedEventArgs e)
        {
            frame.Navigate(new TouchAndGoPage());
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            frame.Navigate(new SettingsPage());
        }

        private void cbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only an AppLanguage item is applied; a cleared selection, which is null, is ignored.
            if (cbLanguage.SelectedItem is AppLanguage language)
                LanguageDictionary.Current.SetLanguage(language.LanguageCode, true);
        }
    }
}
