namespace belvezo.Programs
{
	/// <summary>
	///  Zeilenparameter (für LedScoreDisplay) 
	/// </summary>
	public class LineParameters
	{
		private byte _blinkingSpeed;
		private byte _scrollingSpeed;
		/// <summary>
		/// This flag also carries the text-invert setting; SetTextInvert and SetLineParameters
		/// write it.
		/// </summary>
		private bool _graphicsData;	// note: means also inverted text 
		private TextAlignment _textAlignment;
		private byte _reserved;

		/// <summary>
		/// Geschwindigkeit des Blinkens
		/// </summary>
		public byte BlinkingSpeed
		{
			get { return _blinkingSpeed; }
			set { _blinkingSpeed = value; }
		}
		
		/// <summary>
		/// Geschwindigkeit des Scrollens
		/// </summary>
		public byte ScrollingSpeed
		{
			get { return _scrollingSpeed; }
			set { _scrollingSpeed = value; }
		}
		
		/// <summary>
		/// Soll die Zeile grafische Elemente darstellen
		/// </summary>
		public bool GraphicsData
		{
			get { return _graphicsData; }
			set { _graphicsData = value; }
		}
		
		/// <summary>
		/// Ausrichtung der Zeile
		/// </summary>
		public TextAlignment TextAlignment
		{
			get { return _textAlignment; }
			set { _textAlignment = value; }
		}				

		/// <summary>
		/// Setzt die Parameter zurück
		/// </summary>
		public void Reset() 
		{
			this._blinkingSpeed	= 0;
			this._scrollingSpeed = 0;
			this._graphicsData = false;
			// Resetting uses Left because the enum has no zero member; default(TextAlignment)
			// would be 0, which matches no named value.
			this._textAlignment = TextAlignment.Left;
			this._reserved = 0;
		}

		public byte Reserved {
			get {
				return this._reserved;
			}
			set {
				this._reserved = value;
			}
		}
	}
}
