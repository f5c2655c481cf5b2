/*
 * A list item that shows a program number and a slot for one ProgramPackage dropped onto it. An
 * empty slot shows a drop hint, and a filled one shows the package and a remove button. The hiding
 * Content property switches between these two states, and drop and remove both go through it.
 */
using System.Windows;
using System.Windows.Controls;
using belvezo.Programs;

namespace belvezo.Controls
{
	/// <summary>
	/// Interaction logic for TouchAndGoListBoxItem.xaml
	/// </summary>
	public partial class TouchAndGoListBoxItem : ListBoxItem
	{
		public TouchAndGoListBoxItem(string progNr)
		{
			this.InitializeComponent();
			
			this.lbProgramNumber.Content = progNr;
			// Assigns through the hiding Content property below, so a new item starts out showing
			// the drop hint.
			this.Content = null;

			this.lbProgramName.Visibility = Visibility.Collapsed;
			this.btnRemove.Visibility = Visibility.Collapsed;
		}

		public string ProgramNumber
		{
			get
			{
				return this.lbProgramNumber.Content?.ToString() ?? "";
			}
		}

		/// <summary>
		/// Get or set the program package shown by this item.
		/// </summary>
		new public ProgramPackage Content
		{
			get
			{
				return this.lbProgramName.Content as ProgramPackage;
			}

			set
			{
				this.lbProgramName.Content = value;

				if (value == null)
				{
					// Clear
					this.rctDropHintBorder.Visibility = Visibility.Visible;
					this.spDropHint.Visibility = Visibility.Visible;
					this.lbProgramName.Visibility = Visibility.Collapsed;
					this.btnRemove.Visibility = Visibility.Collapsed;
				}
				else
				{
					// Set
					this.rctDropHintBorder.Visibility = Visibility.Hidden;
					this.spDropHint.Visibility = Visibility.Collapsed;
					this.lbProgramName.Visibility = Visibility.Visible;
					this.btnRemove.Visibility = Visibility.Visible;
				}
			}
		}

		private void ListBoxItem_DragEnter(object sender, DragEventArgs e)
		{
			// Refuses data without a program package, and drags whose event source is this item
			// itself.
			if (!e.Data.GetDataPresent(App.DND_TYPE_PROGRAM_PACKAGE) || sender == e.Source)
			{
				e.Effects = DragDropEffects.None;
			}
			else
			{
				e.Effects = DragDropEffects.Copy;
			}
		}

		private void ListBoxItem_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(App.DND_TYPE_PROGRAM_PACKAGE))
			{
				// The as cast yields null for data of another type, which clears the slot just as
				// the remove button does.
				this.Content = e.Data.GetData(App.DND_TYPE_PROGRAM_PACKAGE) as ProgramPackage;
			}
		}

		private void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			this.Content = null;
		}
	}
}
