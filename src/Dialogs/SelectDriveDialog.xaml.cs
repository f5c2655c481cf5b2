using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace belvezo.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectDriveDialog.xaml
    /// </summary>
    public partial class SelectDriveDialog : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectDriveDialog"/> class.
        /// </summary>
        /// <param name="drives">The drives to choose from.</param>
        public SelectDriveDialog(Dictionary<string, string> drives)
        {
            InitializeComponent();

            foreach (var d in drives.Keys)
            {
                var b = new Controls.ImageButton();
                // A drive whose label is null or only whitespace gets the localized "unnamed"
                // text, so every button still shows a readable name next to its key.
                string dName = string.IsNullOrWhiteSpace(drives[d]) ? belvezo.Localization.LanguageDictionary.Current["SelectDriveDialog:DriveWithoutName"] : drives[d];
                b.Text = d + " [" + dName + "]";
                b.Margin = new Thickness(4);
                b.Style = Application.Current.FindResource("NormalButtonStyle") as Style;
                // The dictionary key is stored in Tag. This lets the shared click handler recover
                // which drive was chosen without keeping a separate lookup.
                b.Tag = d;
                b.Click += Btn_Click;
                spDrives.Children.Add(b);
            }
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedDrive = (sender as Controls.ImageButton).Tag as string;
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            // SelectedDrive stays null if the window is closed without clicking a button.
            this.DialogResult = true;
        }

        /// <summary>
        /// Gets the selected drive.
        /// </summary>
        public string SelectedDrive { get; private set; }
    }
}
