// Stand-in for Xceed.Wpf.Toolkit's ColorPicker and ColorItem.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; }

        public string Name { get; }
    }

    /// <summary>
    /// A drop-down list of AvailableColors.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        private ObservableCollection<ColorItem> availableColors = new ObservableCollection<ColorItem>();

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged;

        public ColorPicker()
        {
            DisplayMemberPath = "Name";
            FillItems();
        }

        public ObservableCollection<ColorItem> AvailableColors
        {
            get { return availableColors; }
            set { availableColors = value; FillItems(); }
        }

        /// <summary>
        /// The assigned value is ignored and the list is only rebuilt from AvailableColors, so no
        /// standard colors ever appear, unlike Xceed's picker, which shows its standard palette
        /// when this is true.
        /// </summary>
        public bool ShowStandardColors
        {
            set { FillItems(); }
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private void FillItems()
        {
            ItemsSource = availableColors.ToList();
            SelectItemOf(SelectedColor);
        }

        private void SelectItemOf(Color? color)
        {
            SelectedItem = ItemsSource.Cast<ColorItem>().FirstOrDefault(i => i.Color == color);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is ColorItem item)
                SelectedColor = item.Color;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            var color = (Color?)e.NewValue;
            if ((picker.SelectedItem as ColorItem)?.Color != color)
                picker.SelectItemOf(color);
            picker.SelectedColorChanged?.Invoke(picker, new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, color));
        }
    }
}
