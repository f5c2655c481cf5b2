namespace belvezo.Programs
{
	/// <summary>
	/// Horizontal text alignment; Left is the default value 0.
	/// </summary>
	public enum TextAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
	}
}
