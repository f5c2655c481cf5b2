/*
 * Shows a program package in the inner lbContent control, with white text while selected, and lets
 * the user drag it out. A left-button press records the start point, and a move with the button
 * held that passes the system drag distance on either axis starts a move drag of the package.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace belvezo.Controls
{
    /// <summary>
    /// Interaction logic for DragableProgramListBoxItem.xaml
    /// </summary>
    public partial class DragableProgramListBoxItem : ListBoxItem
    {
        private Point startPoint;

        public DragableProgramListBoxItem()
        {
            InitializeComponent();
            // Clearing any content from the markup keeps the Content getter's cast to
            // ProgramPackage from failing.
            this.lbContent.Content = null;
        }

        /// <summary>
        /// Gets or sets the program package.
        /// </summary>
        public new Programs.ProgramPackage Content
        {
            get { return (Programs.ProgramPackage)lbContent.Content; }
            set { lbContent.Content = value; }
        }

        private void ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            this.lbContent.Foreground = Brushes.White;
        }

        private void ListBoxItem_Unselected(object sender, RoutedEventArgs e)
        {
            this.lbContent.Foreground = Brushes.Black;
        }

        /// <summary>
        /// While selected, text turns white on gaining keyboard focus and black on losing it;
        /// unselected items keep their colour.
        /// </summary>
        private void ListBoxItem_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsKeyboardFocused)
            {
                if (this.IsSelected)
                {
                    this.lbContent.Foreground = Brushes.White;
                }
            }
            else if (this.IsSelected)
            {
                this.lbContent.Foreground = Brushes.Black;
            }
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.startPoint = e.GetPosition(null);
        }

        private void ListBoxItem_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            // Pressing at (100,50) and moving to (103,58) gives diff (-3,-8); the drag starts once
            // 3 or 8 exceeds its system minimum.
            Vector diff = this.startPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DataObject data = new DataObject(belvezo.App.DND_TYPE_PROGRAM_PACKAGE, lbContent.Content);
                    DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                }
            }
        }
    }
}
