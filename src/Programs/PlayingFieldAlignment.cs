/*
 * Lists five placements for a playing field: centered or against one side.
 */
namespace belvezo.Programs
{
	public enum PlayingFieldAlignment
	{
		Center = 0,
		Left = 1,
		Top = 2,
		Right = 3,
		Bottom = 4,
	}
}
