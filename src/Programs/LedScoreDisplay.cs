/*
 * Declares the contract for an LED score display that a program drives: read-only size, color and
 * firmware properties, per-line settings for blinking, scrolling, inversion and alignment, and
 * text, animation and pixel output. Line-level calls address a line by a byte number.
 */
using System;
using System.Windows;

namespace belvezo.Programs
{
	/// <summary>
	/// Values start at 1, so a default-initialized TextAlignment field holds 0, which matches none
	/// of these members.
	/// </summary>
	public enum TextAlignment
	{
		Left = 1,
		Right = 2,
		Center = 3,
		Pattern = 4
	}
	
	public abstract class LedScoreDisplay
	{
		public abstract bool IsConnected
		{
			get;
		}
		
		public abstract bool UseDefaultDrawing
		{
			get;
			set;
		}
		
		public abstract int TextColumns {
			get;
		}
		
		public abstract int TextRows { 
			get;
		}
		
		public abstract int PixelColumns {
			get;
		}
		
		public abstract int PixelRows {
			get;
		}
		
		public abstract int ColorBits {
			get;
		}
		
		public abstract int DisplayFirmwareVersion {
			get;
		}
		
		public abstract void SetLineParameters(byte line_nr, byte blinkingSpeed, byte scrollingSpeed, bool inverted, TextAlignment align);
		public abstract void SetBlinkingSpeed(byte line_nr, byte speed);
		public abstract void SetScrollingSpeed(byte line_nr, byte speed);
		public abstract void SetTextInvert(byte line_nr, bool inverted);
		public abstract void SetTextAlignment(byte line_nr, TextAlignment align);
		public abstract void Clear(byte line_nr);
		public abstract void SetText(byte line, byte column, String text);
		public abstract void RunBuiltinAnimation(int anim);
		public abstract void SetPixel(int x, int y, int col);
	}
}
