/*
 * Lists four rating modes, including None, with fixed integer values.
 */
namespace belvezo.Programs
{
	public enum RatingMode
	{
		None = 0,
		Time = 1,
		Hits = 2,
		Misses = 3,
	}
}
