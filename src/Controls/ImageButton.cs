using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace belvezo.Controls
{
	/// <summary>
	/// Interaction logic for ImageButton.xaml
	/// </summary>
	[DefaultEvent("Click")]
	public partial class ImageButton : Button
	{
		/// <summary>
		/// Size.Empty means no explicit size was set; Button_Loaded then derives the image size
		/// from FontSize.
		/// </summary>
		private Size _imageSize = Size.Empty;

		// Using a DependencyProperty as the backing store for ImagePosition.  This enables animation, styling, binding, etc...
		public static DependencyProperty ImagePositionProperty = DependencyProperty.Register("ImagePosition", typeof(Dock), typeof(ImageButton), new PropertyMetadata(Dock.Left, ImagePositionChanged));

		/// <summary>
		/// This function is called when the dependency property 'ImagePosition' has changed its value.
		/// </summary>
		/// <param name="sender">ImageButton</param>
		/// <param name="eventArgs">Event Data</param>
		private static void ImagePositionChanged(
			System.Windows.DependencyObject sender, 
			System.Windows.DependencyPropertyChangedEventArgs eventArgs)
		{
			if (sender != null)
			{
				((ImageButton)sender).ImagePosition = (Dock)eventArgs.NewValue;
			}
		}

		// Using a DependencyProperty as the backing store for Image.  This enables animation, styling, binding, etc...
		public static DependencyProperty ImageProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null, ImageChanged));

		/// <summary>
		/// This function is called when the dependency property 'Image' has changed its value.
		/// </summary>
		/// <param name="sender">ImageButton</param>
		/// <param name="eventArgs">Event Data</param>
		private static void ImageChanged(
			System.Windows.DependencyObject sender,
			System.Windows.DependencyPropertyChangedEventArgs eventArgs)
		{
			// Skips the update while the named brush does not exist yet, before
			// InitializeComponent has run.
			if (sender != null && ((ImageButton)sender).ButtonImageBrush != null)
			{
				((ImageButton)sender).ImageSource = (ImageSource)eventArgs.NewValue;
			}
		}

		// Using a DependencyProperty as the backing store for Foreground.  This enables animation, styling, binding, etc...
		public static DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(ImageButton), new PropertyMetadata(Brushes.Black, ForegroundChanged));

		/// <summary>
		/// This function is called when the dependency property 'Foreground' has changed its value.
		/// </summary>
		/// <param name="sender">ImageButton</param>
		/// <param name="eventArgs">Event Data</param>
		private static void ForegroundChanged(
			System.Windows.DependencyObject sender,
			System.Windows.DependencyPropertyChangedEventArgs eventArgs)
		{
			if (sender != null)
			{
				((ImageButton)sender).Foreground = (Brush)eventArgs.NewValue;
			}
		}

		// Using a DependencyProperty as the backing store for ImageSize.  This enables animation, styling, binding, etc...
		public static DependencyProperty ImageSizeProperty = DependencyProperty.Register("ImageSize", typeof(Size), typeof(ImageButton), new PropertyMetadata(Size.Empty, ImageSizeChanged));

		/// <summary>
		/// This function is called when the dependency property 'ImageSize' has changed its value.
		/// </summary>
		/// <param name="sender">ImageButton</param>
		/// <param name="eventArgs">Event Data</param>
		private static void ImageSizeChanged(
			System.Windows.DependencyObject sender,
			System.Windows.DependencyPropertyChangedEventArgs eventArgs)
		{
			// Skips the update until ImageBorder exists, because the ImageSize setter re-runs the
			// layout on it.
			if (sender != null && ((ImageButton)sender).ImageBorder != null)
			{
				((ImageButton)sender).ImageSize = (Size)eventArgs.NewValue;
			}
		}

		// Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
		public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ImageButton), new PropertyMetadata("", TextChanged));

		/// <summary>
		/// This function is called when the dependency property 'Text' has changed its value.
		/// </summary>
		/// <param name="sender">ImageButton</param>
		/// <param name="eventArgs">Event Data</param>
		private static void TextChanged(
			System.Windows.DependencyObject sender,
			System.Windows.DependencyPropertyChangedEventArgs eventArgs)
		{
			// A null value clears and collapses the text like an empty one.
			if (sender != null && ((ImageButton)sender).ButtonText != null)
			{
				((ImageButton)sender).Text = (string)eventArgs.NewValue;
			}
		}

		// Using a DependencyProperty as the backing store for TextDecorations.  This enables animation, styling, binding, etc...
		public static DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(ImageButton), new PropertyMetadata(null, TextDecorationsChanged));

		/// <summary>
		/// This function is called when the dependency property 'TextDecorations' has changed its value.
		/// </summary>
		/// <param name="sender">ImageButton</param>
		/// <param name="eventArgs">Event Data</param>
		private static void TextDecorationsChanged(
			System.Windows.DependencyObject sender,
			System.Windows.DependencyPropertyChangedEventArgs eventArgs)
		{
			if (sender != null && ((ImageButton)sender).Text != null)
			{
				((ImageButton)sender).TextDecorations = (TextDecorationCollection)eventArgs.NewValue;
			}
		}


		// Using a DependencyProperty as the backing store for TextSize.  This enables animation, styling, binding, etc...
		public static DependencyProperty FontSizeProperty = DependencyProperty.Register(
			"FontSize", 
			typeof(double), 
			typeof(ImageButton),
			new PropertyMetadata(12.0, (System.Windows.DependencyObject sender,
										System.Windows.DependencyPropertyChangedEventArgs eventArgs) =>
			{
				((ImageButton)sender).ButtonText.FontSize = (double)eventArgs.NewValue;
			}));



		/// <summary>
		/// Layout values are recomputed when the control loads and again whenever ImageSource or
		/// ImageSize is set.
		/// </summary>
		public ImageButton()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Specifies where relative to text the image should be positioned. Possible values are:
		///		Left, Right, Top and Bottom.
		///		Default is Left.
		/// </summary>
		public Dock ImagePosition
		{
			get
			{
				// The image position is stored as the DockPanel dock of the image border, not in a
				// field of its own.
				return DockPanel.GetDock(this.ImageBorder);
			}
			set
			{
				DockPanel.SetDock(this.ImageBorder, value);
			}
		}

		/// <summary>
		/// Get or set text of the button.
		/// </summary>
		public string Text
		{
			get
			{
				return this.ButtonText.Text;
			}
			set
			{
				this.ButtonText.Text = value;

				// An empty or null text collapses the text block so that an image-only button
				// carries no blank space.
				if (value == "" || value == null)
				{
					this.ButtonText.Visibility = Visibility.Collapsed;
				}
				else
				{
					this.ButtonText.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Specifies TextDecoration of button.
		/// </summary>
		public TextDecorationCollection TextDecorations
		{
			get
			{
				return this.ButtonText.TextDecorations;
			}
			set
			{
				this.ButtonText.TextDecorations = value;
			}
		}

		// Override Content field from class Button.
		new public object Content
		{
			get
			{
				return this.Text;
			}
			set
			{
				// Only the string form of a value is kept, so setting a control as Content shows
				// its ToString text; a null value throws.
				this.Text = value.ToString();
			}
		}

		// Override Foreground field from class Button.
		new public Brush Foreground
		{
			get
			{
				return base.Foreground;
			}
			set
			{
				base.Foreground = value;
				// The image is drawn by using the picture as an opacity mask over the border
				// background, so the foreground brush also tints the image.
				this.ImageBorder.Background = value;
				this.ButtonText.Foreground = value;
			}
		}

		/// <summary>
		/// Get or set Image shown on button.
		/// </summary>
		public ImageSource ImageSource
		{
			get
			{
				return this.ButtonImageBrush.ImageSource;
			}
			set
			{
				this.ButtonImageBrush.ImageSource = value;

				if (value == null)
				{
					this.ImageBorder.Visibility = Visibility.Collapsed;
				}
				else
				{
					this.ImageBorder.Visibility = Visibility.Visible;
					// Re-runs the size and spacing layout because both depend on whether an image
					// is present.
					this.Button_Loaded(this, null);
				}
			}
		}

		/// <summary>
		/// Get or set size of Image displayed on button.
		/// By default the size of the image is determined from button size.
		/// </summary>
		public Size ImageSize
		{
			get
			{
				return this.ImageBorder.RenderSize;
			}
			set
			{
				this._imageSize = value;
				this.Button_Loaded(this, null);
			}
		}

		/// <summary>
		/// Get or set text size of the button.
		/// </summary>
		public double FontSize
		{
			get
			{
				return this.ButtonText.FontSize;
			}
			set
			{
				this.ButtonText.FontSize = value;
			}
		}

		/// <summary>
		/// This function is called when button has finished loading.
		/// </summary>
		/// <param name="sender">ImageButton</param>
		/// <param name="e"></param>
		private void Button_Loaded(object sender, RoutedEventArgs e)
		{
			this.ButtonText.FontFamily = this.FontFamily;
			this.ButtonText.FontSize = this.FontSize;
			this.ButtonText.FontStretch = this.FontStretch;
			this.ButtonText.FontStyle = this.FontStyle;
			this.ButtonText.FontWeight = this.FontWeight;

			this.ButtonText.VerticalAlignment = VerticalAlignment.Center;
			this.ButtonText.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
			// Tightens the line height to 80% of the font size; for a 12pt font the line is 9.6
			// units high.
			this.ButtonText.LineHeight = 0.8 * this.FontSize;

			// Initialize image and text size
			if (this.ImageSource != null)
			{
				if (_imageSize != Size.Empty)
				{
					this.ImageBorder.Width = _imageSize.Width;
					this.ImageBorder.Height = _imageSize.Height;
					this.ImageBorder.MinWidth = this.ImageBorder.Width;
					this.ImageBorder.MinHeight = this.ImageBorder.Height;
				}
				else
				{
					// Without an explicit size the image is square at 1.5 times the font size;
					// 12pt text gives an 18x18 image.
					this.ImageBorder.Width = this.FontSize * 1.5;
					this.ImageBorder.Height = this.ImageBorder.Width;
					this.ImageBorder.MinWidth = this.ImageBorder.Width;
					this.ImageBorder.MinHeight = this.ImageBorder.Width;
				}
			}




			if (!string.IsNullOrEmpty(this.Text) && this.ImageSource != null)
			{
				double distance = 0;

				// This branch is passed when button has image and text; image and text are displayed in extra columns

				switch (this.ImagePosition)
				{
					case Dock.Left:
						// The gap beside the image is 30% of the image width but never less than
						// 8; an 18-wide image gives 5.4, which is raised to 8.
						distance = 0.3 * this.ImageBorder.Width;

						if (distance < 8)
						{
							distance = 8;
						}

						// The small top padding of 20% of the font size lowers side-by-side text
						// to line up with the image.
						this.ButtonText.Padding = new Thickness(0, 0.2 * this.FontSize, 0, 0);
						this.ButtonText.Margin = new Thickness(distance, 0, 0, 0);

						break;
					case Dock.Top:
						// Above or below the image the gap is 12.5% of the image height with a
						// minimum of 4.
						distance = 0.125 * this.ImageBorder.Height;

						if (distance < 4)
						{
							distance = 4;
						}

						this.ButtonText.Padding = new Thickness(0, 0, 0, 0);
						this.ButtonText.Margin = new Thickness(0, distance, 0, 0);

						break;
					case Dock.Right:
						distance = 0.3 * this.ImageBorder.Width;

						if (distance < 8)
						{
							distance = 8;
						}

						this.ButtonText.Padding = new Thickness(0, 0.2 * this.FontSize, 0, 0);
						this.ButtonText.Margin = new Thickness(0, 0, distance, 0);
						
						break;
					case Dock.Bottom:
						distance = 0.125 * this.ImageBorder.Height;

						if (distance < 4)
						{
							distance = 4;
						}

						this.ButtonText.Padding = new Thickness(0, 0, 0, 0);
						this.ButtonText.Margin = new Thickness(0, 0, 0, distance);

						break;
				}

			}
			else if (!string.IsNullOrEmpty(this.Text) && (this.ImagePosition == Dock.Left || this.ImagePosition == Dock.Right))
			{
				// This branch is passed when button has text only but text is shown in extra column
				this.ButtonText.Padding = new Thickness(0, 0.2 * this.FontSize, 0, 0);
			}
			else
			{
				// With no text, padding and margin are reset so that earlier settings do not shift
				// an image-only button.
				this.ButtonText.Padding = new Thickness(0, 0, 0, 0);
				this.ButtonText.Margin = new Thickness(0, 0, 0, 0);
			}
		}

	}
}
