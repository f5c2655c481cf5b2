/*
 * Renders a grid of clickable lamp buttons and reports presses as column-and-row events. BuildArea
 * creates one Border per cell, each holding an Image, and stores them in fields indexed [column,
 * row]. It runs again whenever AreaWidth or AreaHeight actually changes, which replaces every cell
 * and drops any lit colors. LightOn, LightOff and SetPressed change a single cell and silently
 * ignore coordinates outside the area, while GetColorAt reads back the color kept in each border's
 * Tag. A mouse down records the pressed position, and the next mouse up reports that same
 * position.
 */
using belvezo.Editor;
using belvezo.Programs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace belvezo.Controls
{
	/// <summary>
	/// Interaction logic for MeltaTroArea.xaml
	/// </summary>
	public partial class MeltaTroArea : UserControl
	{
		public struct Position
		{
			public Position(int column, int row)
			{
				this.Column = column;
				this.Row = row;
			}

			public int Column { get; private set; }
			public int Row { get; private set; }
		}

		/// <summary>
		/// Set by Image_MouseDown and read by Image_MouseUp, so a release reports where the press
		/// started; before any press it is (0, 0).
		/// </summary>
		private Position pressedPosition = new Position(0, 0);

		private const int MaxAreaWidth = 24;
		private const int MaxAreaHeight = 24;
		private int _areaWidth = 8;
		private int _areaHeight = 8;
		private Border[,] fields;

		public event EventHandler<MeltaTroArea.Position> AreaMouseDown;

		public event EventHandler<MeltaTroArea.Position> AreaMouseUp;

		
		public MeltaTroArea()
		{
			this.InitializeComponent();
			this.BuildArea();
		}

		public int AreaWidth 
		{ 
			get { return this._areaWidth; } 
			set 
			{
				// limit area width
				var newWidth = value <= 2 ? 2 : value >= MaxAreaWidth ? MaxAreaWidth : value;

				// The width is clamped to 2..24, so 1 becomes 2 and 30 becomes 24; an equal value
				// skips BuildArea and keeps the lit fields.
				if (newWidth != this._areaWidth)
				{
					this._areaWidth = newWidth;
					this.BuildArea();
				}
			} 
		}

		public int AreaHeight 
		{ 
			get { return this._areaHeight; } 
			set
			{
				// limit area height
				var newHeight = value <= 4 ? 4 : value >= MaxAreaHeight ? MaxAreaHeight : value;

				// The height is clamped to 4..24, so 3 becomes 4; only a real change rebuilds the
				// grid and resets all fields.
				if (newHeight != this._areaHeight)
				{
					this._areaHeight = newHeight;
					this.BuildArea();
				}
			}
		}

		static readonly Color BackgroundColor = Color.FromRgb(53, 50, 44);

		static readonly SolidColorBrush BackgroundBrush = new SolidColorBrush(BackgroundColor);

		static readonly System.Windows.Media.Imaging.BitmapImage MeltaTroButtonImage = new System.Windows.Media.Imaging.BitmapImage(
			new Uri(@"pack://application:,,,/meltatro advanced;component/Images/meltatro_button_black.png", UriKind.Absolute));

		static readonly System.Windows.Media.Imaging.BitmapImage PressedMeltaTroButtonImage = new System.Windows.Media.Imaging.BitmapImage(
			new Uri(@"pack://application:,,,/meltatro advanced;component/Images/meltatro_button_pressed.png", UriKind.Absolute));

		/// <summary>
		/// Mean of the three channels scaled to 0..1: white gives 1.0, black 0.0, and the
		/// background (53, 50, 44) about 0.19.
		/// </summary>
		private double Brightness(Color c)
		{
			return (c.R + c.G + c.B) / 765.0;
		}

		public void LightOn(int column, int row, Color color)
		{
			if (column < 0 || column >= this.AreaWidth)
				return;

			if (row < 0 || row >= this.AreaHeight)
				return;

			double backgroundBrightness = this.Brightness(MeltaTroArea.BackgroundColor);
			double targetBrightness = this.Brightness(color);

			// Colors no brighter than the background keep a share of it that grows as they get
			// darker: black gives a factor of 1 and keeps the full background, while a brighter
			// color gives 0 and keeps none.
			double weakening = (targetBrightness <= backgroundBrightness ) ? backgroundBrightness - targetBrightness : 0.0;

			var factoredBackground = Color.Multiply(MeltaTroArea.BackgroundColor, (float)(weakening / backgroundBrightness));

			// The requested color is doubled and added, then each channel is capped at 255; for
			// (200, 0, 0), which is brighter than the background, the factor is 0 and the result
			// is (255, 0, 0).
			int red = factoredBackground.R + 2 * color.R;
			int green = factoredBackground.G + 2 * color.G;
			int blue = factoredBackground.B + 2 * color.B;

			red = (red > 255) ? 255 : red;
			green = (green > 255) ? 255 : green;
			blue = (blue > 255) ? 255 : blue;


			var targetColor = Color.FromRgb((byte)red, (byte)green, (byte)blue);
			// Tag keeps the requested color rather than the displayed one, so GetColorAt returns
			// what the caller passed.
			this.fields[column, row].Tag = color;
			this.fields[column, row].Background = new SolidColorBrush(targetColor);
		}

		public void LightOn(Position pos, Color color)
		{
			this.LightOn(pos.Column, pos.Row, color);
		}

		public void LightOff(int column, int row)
		{
			if (column < 0 || column >= this.AreaWidth)
				return;

			if (row < 0 || row >= this.AreaHeight)
				return;

			// Storing the background color makes GetColorAt report this field as black.
			this.fields[column, row].Tag = MeltaTroArea.BackgroundColor;
			this.fields[column, row].Background = MeltaTroArea.BackgroundBrush;
		}

		public void LightOff(Position pos)
		{
			this.LightOff(pos.Column, pos.Row);
		}

		/// <summary>
		/// Swaps only the button image; the field's color and Tag stay unchanged.
		/// </summary>
		public void SetPressed(int column, int row, bool pressed)
		{
			if (column < 0 || column >= this.AreaWidth)
				return;

			if (row < 0 || row >= this.AreaHeight)
				return;

			((Image)this.fields[column, row].Child).Source = (pressed ? MeltaTroArea.PressedMeltaTroButtonImage : MeltaTroArea.MeltaTroButtonImage);
		}

		public void SetPressed(Position pos, bool pressed)
		{
			this.SetPressed(pos.Column, pos.Row, pressed);
		}

		/// <summary>
		/// Lights all fields of the area with the given color.
		/// </summary>
		public void Clear(Color col)
		{
			for (int i = 0; i < this.AreaHeight; i++)
			{
				for (int j = 0; j < this.AreaWidth; j++)
				{

					LightOn(j, i, col);
				}
			}
		}

		/// <summary>
		/// Clears the area by switching off all fields.
		/// </summary>
		public void Clear()
		{
			// Clear by changing background on all fields to default
			for (int i = 0; i < this.AreaHeight; i++)
			{
				for (int j = 0; j < this.AreaWidth; j++)
				{

					LightOff(j, i);
				}
			}
		}

		/// <summary>
		/// Get the color of the specified field. If the target position is outside of the 
		/// playing field boundaries the function will return the color black as "no color".
		/// </summary>
		/// <param name="x">Indicates the target's x-position</param>
		/// <param name="y">Indicates the target's y-position</param>
		/// <returns>Returns the color of the given position or the special color black for out of range positions.</returns>
		public Color GetColorAt(int x, int y)
		{
			if (x >= 0 && x < this.AreaWidth && y >= 0 && y < this.AreaHeight)
			{
				// Fields built by BuildArea hold MeltaTroColors.Black in their Tag, while LightOff
				// stores the background color; both read back as black.
				var color = (Color)this.fields[x, y].Tag;

				if (color == MeltaTroArea.BackgroundColor)
				{
					return MeltaTroColors.Black;
				}
				else
				{
					return color;
				}
			}
			else
			{
				return MeltaTroColors.Black;
			}
		}

		private void BuildArea()
		{		
			// Drops the previous cells, so any lit colors and pressed images are lost on rebuild.
			this.grdArea.Children.Clear();

			this.fields = new Border[this.AreaWidth, this.AreaHeight];

			// The icon edge depends on the larger dimension: the default 8x8 gives 48, 10x6 gives
			// 32, anything over 16 gives 20, and the smallest 2x4 gives 96.
			int imgWidth = this.AreaWidth > 16 || this.AreaHeight > 16 ? 20 :
										   this.AreaWidth > 12 || this.AreaHeight > 12 ? 24 :
										   this.AreaWidth > 8 || this.AreaHeight > 8 ? 32 :
										   this.AreaWidth > 4 || this.AreaHeight > 4 ? 48 :
										   96;

			for (int i = 0; i < this.AreaHeight; i++)
			{
				for (int j = 0; j < this.AreaWidth; j++)
				{
					Border b = new Border();
					b.Tag = Programs.MeltaTroColors.Black;
					b.Background = MeltaTroArea.BackgroundBrush;

					Image img = new Image();
					img.Source = MeltaTroArea.MeltaTroButtonImage;
					img.Width = imgWidth;
					img.Height = imgWidth;
					// Row-major index that Image_MouseDown decodes back into a position; with
					// width 8, cell (5, 1) gets 13.
					img.Tag = i * this.AreaWidth + j;
					img.MouseDown += new MouseButtonEventHandler(Image_MouseDown);
					img.MouseUp += new MouseButtonEventHandler(Image_MouseUp);
					b.Child = img;

					this.grdArea.Children.Add(b);
					Grid.SetColumn(b, j);
					Grid.SetRow(b, i);

					// Indexed [column, row] even though the loops run row first; LightOn and
					// GetColorAt use the same order.
					this.fields[j, i] = b;
				}
			}

			
		}

		private void Image_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Raised on release over any cell, but with the position of the last press rather than
			// the cell released on.
			if (this.AreaMouseUp != null)
			{
				this.AreaMouseUp(this, this.pressedPosition);
			}
		}

		private void Image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var image = (Image)sender;
			// Reverses the BuildArea index: with width 8, tag 13 gives column 13 % 8 = 5 and row
			// 13 / 8 = 1.
			int tag = (int)image.Tag;
			// Position: X-Koordinate = i % w, Y-Koordinate i / w

			this.pressedPosition = new Position(tag % this.AreaWidth, tag / this.AreaWidth);

			if (this.AreaMouseDown != null)
			{
				this.AreaMouseDown(this, this.pressedPosition);
			}
		}
	}
}
