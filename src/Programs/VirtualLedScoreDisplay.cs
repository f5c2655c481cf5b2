/*
 * Provides an in-memory implementation of LedScoreDisplay that keeps one LineParameters object per
 * line and updates it through the line setters. Every setter checks IsConnected, which is always
 * true here, and that the line number is below the array length before writing; out-of-range lines
 * are ignored without an error. The size, color and firmware properties return private fields that
 * this class only reads, so they report 0, and animation and pixel output have no effect.
 */
using System.Windows;

namespace belvezo.Programs
{
	/// <summary>
	/// Virtuelles LedScore Display für die App
	/// </summary>
	public class VirtualLedScoreDisplay : LedScoreDisplay
	{
		/// <summary>
		/// Holds the per-line settings; its length bounds every line_nr that the setters and Clear
		/// accept.
		/// </summary>
		LineParameters[] lineParameters;
		private int   _charColumns;
		private int   _charLines;
		private int   _pixelColumns;
		private int   _pixelLines;
		private int	  _colorBits; 
		private int	  _displayFirmwareVersion;
		private bool _useDefaultDrawing = true;

		public VirtualLedScoreDisplay()
		{
			this.InitLineParameters();
		}
		
		public override bool IsConnected
		{
			get {
				return true;
			}
		}
		
		public override bool UseDefaultDrawing
		{
			get {
				return this._useDefaultDrawing;
			}
			set {
				this._useDefaultDrawing = value;
			}
		}
		
		public override int TextColumns {
			get {
				return this._charColumns;
			}
		}
		
		public override int TextRows { 
			get {
				return this._charLines;
			}
		}
		
		public override int PixelColumns {
			get {
				return this._pixelColumns;
			}
		}
		
		public override int PixelRows {
			get {
				return this._pixelLines;
			}
		}
		
		public override int ColorBits {
			get {
				return this._colorBits;
			}
		}
		
		public override int DisplayFirmwareVersion {
			get {
				return this._displayFirmwareVersion;
			}
		}

		/// <summary>
		/// Sizes the array from _charLines; with a positive count such as 4 it creates four
		/// separate LineParameters objects, so changing one line never affects another.
		/// </summary>
		private void InitLineParameters()
		{
			if (this._charLines > 0) {
				this.lineParameters = new LineParameters[this._charLines];
				for (int i = 0; i < this._charLines; i++) {
					this.lineParameters[i] = new LineParameters();
				}
			} else {
				// A zero or negative line count still yields one entry, so lineParameters is never
				// left null or empty and index 0 is always valid.
				this.lineParameters = new LineParameters[] { new LineParameters() };
			}
		}

		private void WriteLineParameters(byte line_nr)
		{
		}

		/// <summary>
		/// Set the parameters of a ScoreLedDisplay line
		/// </summary>
		/// <param name="line_nr">The target line (0..3)</param>
		/// <param name="blinkingSpeed">Blink on= blinkingSpped, blink off=(0xff-blinkingSpeed). Set 0 to disable blinking</param>
		/// <param name="scrollingSpeed">Steps/second in ms. Set 0 to disable scolling</param>
		/// <param name="inverted">Invert text</param>
		/// <param name="align">Text alignment</param>
		public override void SetLineParameters(byte line_nr, byte blinkingSpeed, byte scrollingSpeed, bool inverted, TextAlignment align)
		{
			// Writes all four settings in one step; the inverted flag is stored in GraphicsData,
			// as SetTextInvert also does. A line_nr of 1 against the single-entry array fails the
			// guard and nothing changes.
			if (this.IsConnected && line_nr < this.lineParameters.Length) {				
				this.lineParameters[line_nr].BlinkingSpeed = blinkingSpeed;
				this.lineParameters[line_nr].ScrollingSpeed = scrollingSpeed;
				this.lineParameters[line_nr].GraphicsData = inverted;
				this.lineParameters[line_nr].TextAlignment = align;
				this.WriteLineParameters(line_nr);
			}
		}

		public override void SetBlinkingSpeed(byte line_nr, byte speed)
		{
			if (this.IsConnected && line_nr < this.lineParameters.Length) {				
				this.lineParameters[line_nr].BlinkingSpeed = speed;
				this.WriteLineParameters(line_nr);
			}
		}
		
		public override void SetScrollingSpeed(byte line_nr, byte speed)
		{
			if (this.IsConnected && line_nr < this.lineParameters.Length) {
				this.lineParameters[line_nr].ScrollingSpeed = speed;
				this.WriteLineParameters(line_nr);
			}
		}

		public override void SetTextInvert(byte line_nr, bool inverted)
		{
			if (this.IsConnected && line_nr < this.lineParameters.Length) {
				this.lineParameters[line_nr].GraphicsData = inverted;
				this.WriteLineParameters(line_nr);
			}
		}
		
		public override void SetTextAlignment(byte line_nr, TextAlignment align)
		{
			if (this.IsConnected && line_nr < this.lineParameters.Length) {
				this.lineParameters[line_nr].TextAlignment = align;
				this.WriteLineParameters(line_nr);
			}
		}

		/// <summary>
		/// Clear line parameters
		/// </summary>
		/// <param name="line_nr">The target line, value 255 -> all lines</param>
		public override void Clear(byte line_nr)
		{
			// Unlike the setters, Clear does not consult IsConnected; Reset returns a line to
			// blink 0, scroll 0, not inverted, Left alignment and Reserved 0.
			if (this.lineParameters != null) {
				if (line_nr == 0xff) {
					for (int i = 0; i < this.lineParameters.Length; i++) {
						this.lineParameters[i].Reset();
						this.WriteLineParameters((byte)i);
					}
				} else if (line_nr < this.lineParameters.Length) {
					this.lineParameters[line_nr].Reset();
					this.WriteLineParameters(line_nr);
				}
			}
		}

		/// <summary>
		/// Write text to line
		/// </summary>
		/// <param name="line">Line</param>
		/// <param name="column">Character poition at the targeted line</param>
		/// <param name="text">Text to write</param>
		public override void SetText(byte line, byte column, string text)
		{
			byte[] data = new byte[2 + text.Length];
			data[0] = line;
			data[1] = column;
			for (int i = 0; i < text.Length; i++) {
				data[2+i] = (byte)text[i];
			}
		}

		public override void RunBuiltinAnimation(int anim)
		{
			// nothing
		}

		public override void SetPixel(int x, int y, int col)
		{
			// nothing
		}
	}
}
