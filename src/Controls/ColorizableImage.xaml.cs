/*
 * Colours an image by handing its ImageSource to the named ImageMaskBrush and its Foreground brush
 * to ImageBorder's background. Values set through the dependency property, as in markup or
 * bindings, reach the border through ForegroundChanged. The CLR Foreground setter writes the
 * border directly and leaves the dependency property's value unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace belvezo.Controls
{
    /// <summary>
    /// Interaction logic for ColorizableImage.xaml
    /// </summary>
    public partial class ColorizableImage : UserControl
    {
        /// <summary>
        /// Hides the inherited Foreground property with one owned by this control, defaulting to
        /// black.
        /// </summary>
        public static new DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(belvezo.Controls.ColorizableImage), new PropertyMetadata(Brushes.Black, ForegroundChanged));



        public ColorizableImage()
        {
            InitializeComponent();
        }

        public ImageSource ImageSource
        {
            get { return this.ImageMaskBrush.ImageSource; }
            set { this.ImageMaskBrush.ImageSource = value; }
        }

        public new Brush Foreground
        {
            get { return this.ImageBorder.Background; }
            set { this.ImageBorder.Background = value; }
        }

        private static void ForegroundChanged(DependencyObject sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            if (sender == null) { return; }
            var img = (belvezo.Controls.ColorizableImage)sender;
            img.Foreground = (Brush)eventArgs.NewValue;
        }
    }
}
