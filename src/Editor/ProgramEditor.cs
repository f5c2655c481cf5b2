using System.Collections.ObjectModel;
using belvezo.Programs;
using Xceed.Wpf.Toolkit;

namespace belvezo.Editor
{
	/// <summary>
	/// Shared helpers of the program editor pages.
	/// </summary>
	public static class ProgramEditor
	{
		/// <summary>
		/// The colours the wall can show by name; black is left out, it is an unlit button.
		/// </summary>
		public static ObservableCollection<ColorItem> GetStandardColors()
		{
			return new ObservableCollection<ColorItem>
			{
				new ColorItem(MeltaTroColors.Red, "Rot"),
				new ColorItem(MeltaTroColors.Green, "Grün"),
				new ColorItem(MeltaTroColors.Yellow, "Gelb"),
				new ColorItem(MeltaTroColors.Blue, "Blau"),
				new ColorItem(MeltaTroColors.Magenta, "Magenta"),
				new ColorItem(MeltaTroColors.Cyan, "Cyan"),
				new ColorItem(MeltaTroColors.White, "Weiß"),
			};
		}
	}
}
