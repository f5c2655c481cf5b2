using System;
using System.Windows;
using System.Windows.Controls;
using belvezo.Localization;

namespace belvezo.Controls
{
	public partial class NavigationBar : UserControl
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(NavigationBar),
	new PropertyMetadata(""));

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => this.SetValue(TitleProperty, value);
		}

		public static readonly DependencyProperty BackNavigationTitleProperty = DependencyProperty.Register("BackNavigationTitle", typeof(string), typeof(NavigationBar),
	new PropertyMetadata(""));

		public string BackNavigationTitle
		{
			get => (string)GetValue(BackNavigationTitleProperty);
			set => this.SetValue(BackNavigationTitleProperty, value);
		}



		/// <summary>
		/// Initialisiert eine Instanz der NavigationBar
		/// </summary>
		public NavigationBar()
		{
			this.InitializeComponent();
			this.Title = "Title";
			// The back button defaults to the localized "go back" text.
			this.BackNavigationTitle = LanguageDictionary.Current.GetLocalizedText("Navigation:GoBack");
		}

		/// <summary>
		/// Initialisiert eine Instanz der NavigationBar mit den definierten Namen
		/// </summary>
		/// <param name="title">Der Titel dieser Seite</param>
		/// <param name="backNavigationTitle">Der Titel dieser Seite auf die zurueckgenavigiert wird oder null wenn lokalisiertes "Zurueck" angezeigt werden soll</param>
		public NavigationBar(string title, string backNavigationTitle = null)
		{
			this.InitializeComponent();
			this.Title = title;
			// A null back title falls back to the localized "go back" text, so callers can leave
			// it out.
			this.BackNavigationTitle = backNavigationTitle ?? LanguageDictionary.Current.GetLocalizedText("Navigation:GoBack");
		}

		public event EventHandler BackButtonClicked;

		public bool ShowBackButton
		{
			get
			{
				// IsVisible is also false while the bar itself is not shown, so this can read
				// false even after setting true.
				return this.btnBack.IsVisible;
			}

			set
			{
				this.btnBack.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			// The event sender is the clicked button, not this bar.
			this.BackButtonClicked?.Invoke(sender, new EventArgs());
		}
	}
}
